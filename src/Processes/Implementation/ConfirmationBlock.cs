/*
 * Sends a confirmation email with tag-replaced subject and question text, then waits until the
 * newest log record of this block gets a non-empty DataResult or the process is cancelled.
 * GetNextBlockId reads that same record again and follows the connection whose source port name
 * equals the stored answer, so the Answers keys serve as port names. Validate requires the
 * recipient, subject, question and at least one answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Master.Database;
using Master.Models.Enums;
using Master.Processes.Attributes;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace Master.Processes.Implementation;

/// <summary>
/// Блок подтверждения решения по процессу
/// </summary>
public class ConfirmationBlock:AbstractBlock
{
    public override string Type => "confirmation";
    public override int Position => 3;
    public override string Group => "mail";

    public override string Icon => "/Images/BPM/BlockIcons/mail_confirm.svg";

    public override string Color => "#F6E7F9";

    /// <summary>
    /// Адрес получателя
    /// </summary>
    [Tagged]
    public string RecipientEmail { get; set; }
    
    /// <summary>
    /// Тема письма
    /// </summary>
    [Tagged]
    public string EmailSubject { get; set; }
    
    /// <summary>
    /// Содержимое письма
    /// </summary>
    [Tagged]
    [HtmlFormat]
    public string Question { get; set; }
    
    /// <summary>
    /// Варианты решений, где ключ - наименование порта блока, в который будет направлен поток исполнения, а значение - текст соответствующего решения
    /// </summary>
    public Dictionary<string, string> Answers { get; set; }
    
    /// <summary>
    /// Only the top input port is declared here; outgoing connections are matched by port name in
    /// GetNextBlockId.
    /// </summary>
    protected override void InitProtected()
    {
        BlockName = Type;
        Ports = new List<Port>
        {
            new()
            {
                Position = PortPosition.Top,
                PortName = "topIn",
                Type = PortType.In
            }
        };
    }
    
    public override async Task Execute()
    {
        var processHistoryRecord = await BlockConfiguration.processesService.GetActualProcessHistory(BlockConfiguration.processId);
        
        // If the block has run more than once in this process history, ordering by StartTime
        // descending picks the newest log record, which belongs to the current run.
        var targetProcessLog = processHistoryRecord.Logs.Where(w => w.BlockId == Id).OrderByDescending(o => o.StartTime).FirstOrDefault();
        
        var subject = BlockConfiguration.ReplaceTagsInText(EmailSubject);
        var content = BlockConfiguration.ReplaceTagsInText(Question);
        
        // The log record Id goes out with the mail, and the loop below watches that same record's
        // DataResult.
        await BlockConfiguration.notificationService.SendProcessConfirmationMail(RecipientEmail, targetProcessLog.Id, content, subject, Answers);

        while (String.IsNullOrEmpty(targetProcessLog.DataResult))
        {
            if (ProcessResources.processesCancellationTokens[BlockConfiguration.processId].IsCancellationRequested)
                break;
            
            // ReloadAsync re-reads the row from the database. Without it, the tracked entity would
            // keep its in-memory DataResult and the loop would not see a value stored elsewhere.
            await BlockConfiguration.dbContext.Entry(targetProcessLog).ReloadAsync();
            
            // ждем пока оператор ответит
            if (String.IsNullOrEmpty(targetProcessLog.DataResult))
                try
                {
                    // The 30-second wait is tied to the process token. Cancellation ends it early
                    // with TaskCanceledException, and the loop exits without an answer.
                    await Task.Delay(TimeSpan.FromSeconds(30), ProcessResources.processesCancellationTokens[BlockConfiguration.processId].Token);
                }
                catch (TaskCanceledException)
                {
                    break;
                }
        }
    }
    
    public override async Task<string> GetNextBlockId()
    {
        var processHistoryRecord = await BlockConfiguration.processesService.GetActualProcessHistory(BlockConfiguration.processId);
        
        var targetProcessLog = processHistoryRecord.Logs.Where(w => w.BlockId == Id).OrderByDescending(o => o.StartTime).FirstOrDefault();
        
        // Returns null when no connection leaves a port named after the stored answer, for example
        // when the loop ended on cancellation with DataResult still empty.
        return Connections.FirstOrDefault(f => f.SourcePort.PortName == targetProcessLog.DataResult)?.TargetBlockId;
    }

    public override List<string> GetOutParametersByPort(Port outPort)
    {
        return new();
    }
    
    public override string Validate()
    {
        // Returns a message key for the first failing check, or null when all required fields and
        // at least one answer are set.
        if (String.IsNullOrEmpty(RecipientEmail) || String.IsNullOrEmpty(EmailSubject) || String.IsNullOrEmpty(Question))
            return "ConfirmationParameters_BaseParametersNotSpecified";
        
        if (Answers == null || Answers.Count == 0)
            return "ConfirmationParameters_AnswersNotSpecified";

        return null;
    }
}
