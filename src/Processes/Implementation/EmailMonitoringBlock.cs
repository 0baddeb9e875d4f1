/*
 * Polls the notification service every 30 seconds for a message in MailFolder that matches
 * FilterParameters, until one arrives or the process is cancelled. The found message is serialized
 * to JSON into the newest log record of this block. Its subject, body, senders, receivers and copy
 * list are offered to later blocks through the single output port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Master.Database;
using Master.Processes.Attributes;
using Master.SerializationTypes;
using Newtonsoft.Json;

namespace Master.Processes.Implementation;

/// <summary>
/// Блок ожидания получения письма по условию в указанной папке
/// </summary>
public class EmailMonitoringBlock : AbstractBlock
{
    public override string Type => "emailmonitoring";

    public override int Position => 1;
    public override string Group => "mail";

    public override string Icon => "/Images/BPM/BlockIcons/mail_monitoring.svg";

    public override string Color => "#E7F9F2";

    protected override void InitProtected()
    {
        BlockName = Type;
        Ports = new List<Port>
        {
            new()
            {
                Position = PortPosition.Bottom,
                PortName = "bottomIn",
                Type = PortType.In
            },
            new()
            {
                Position = PortPosition.Left,
                PortName = "leftIn",
                Type = PortType.In
            },
            new()
            {
                Position = PortPosition.Top,
                PortName = "topIn",
                Type = PortType.In
            },
            new()
            {
                Position = PortPosition.Right,
                PortName = "rightOut",
                Type = PortType.Out
            },
        };
    }

    /*
     * Имя папки с сообщениями
     */
    public string MailFolder { get; set; }

    /// <summary>
    /// Passed to GetEmailMessage on every poll; it defaults to true.
    /// </summary>
    public bool MarkAsRead { get; set; } = true;
    
    public List<EmailMonitoringFilterParameter> FilterParameters { get; set; }

    public override async Task Execute()
    {
        EmailMessageData foundMessage = null;
        while (foundMessage == null)
        {
            if (ProcessResources.processesCancellationTokens[BlockConfiguration.processId].IsCancellationRequested)
                break;
            
            // The process token also goes to the fetch call, not only to the wait below.
            foundMessage = await BlockConfiguration.notificationService.GetEmailMessage(MailFolder, MarkAsRead, FilterParameters, ProcessResources.processesCancellationTokens[BlockConfiguration.processId].Token);
            
            if (foundMessage != null)
            {
                // сохраняем результат
                var processHistoryRecord = await BlockConfiguration.processesService.GetActualProcessHistory(BlockConfiguration.processId);
                
                // This is the newest log record of this block by StartTime, the one for the
                // current run. Update plus SaveChangesAsync persist its DataResult and end the
                // loop.
                var targetProcessLog = processHistoryRecord.Logs.Where(w => w.BlockId == Id).OrderByDescending(o => o.StartTime).FirstOrDefault();
                targetProcessLog.DataResult = JsonConvert.SerializeObject(foundMessage);
                
                BlockConfiguration.dbContext.Update(targetProcessLog);
                await BlockConfiguration.dbContext.SaveChangesAsync();
            }
            else
            {
                try
                {
                    // Cancellation during the 30-second pause raises TaskCanceledException and
                    // leaves the loop with no message saved.
                    await Task.Delay(TimeSpan.FromSeconds(30), ProcessResources.processesCancellationTokens[BlockConfiguration.processId].Token);
                }
                catch (TaskCanceledException)
                {
                    break;
                }
            }
        }
    }
    
    public override async Task<string> GetNextBlockId()
    {
        // rightOut is the only output port, so the first connection from any Out port is the one
        // leaving it. The result is null if nothing is connected.
        var nextConnection = Connections.FirstOrDefault(f => f.SourcePort.Type == PortType.Out);
        return nextConnection?.TargetBlockId;
    }

    public override List<string> GetOutParametersByPort(Port outPort)
    {
        // nameof keeps these names in step with the EmailMessageData property names. Input ports
        // expose no parameters.
        if (outPort.Type == PortType.Out)
            return new()
            {
                nameof(EmailMessageData.Subject),
                nameof(EmailMessageData.MessageBody),
                nameof(EmailMessageData.Senders),
                nameof(EmailMessageData.Receivers),
                nameof(EmailMessageData.CopiedTo)
            };

        return new();
    }
}
