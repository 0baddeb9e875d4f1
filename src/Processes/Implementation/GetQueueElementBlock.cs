/*
 * Waits for an item from the queue named QueueName, retrying every 30 seconds until the queue
 * service returns one or the process is cancelled. A received item is marked either Processing or
 * Processed and saved through the queue service. Its Data and Id are then written as JSON into the
 * newest log record of this block. Those two values are the block's output parameters. A change
 * notification for the item is sent only once the loop has ended with an item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Master.Database;
using Master.Models.Enums;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using QueueItem = Master.Models.QueueItem;

namespace Master.Processes.Implementation;

/// <summary>
/// Блок получения элемента из очереди
/// </summary>
public class GetQueueElementBlock : AbstractBlock
{
    public override string Type => "getqueueelement";
    public override int Position => 1;
    public override string Group => "queue";

    public override string Icon => "/Images/BPM/BlockIcons/get_from_queue_small.png";

    public override string Color => "#FFF0D9";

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

    /// <summary>
    /// Наименование очереди элементов
    /// </summary>
    public string QueueName { get; set; }
    
    /// <summary>
    /// Статус элемента очереди после получения его в процессе
    /// </summary>
    public QueueItemStatus QueueElementStatusAfterReceiving { get; set; }
    
    /// <summary>
    /// Признак элемента очереди
    /// </summary>
    public string Reference { get; set; }
    
    /// <summary>
    /// Приоритет элемента очереди
    /// Значение null является самым низким приоритетом
    /// </summary>
    public int? Priority { get; set; }
    
    /// <summary>
    /// Дополнительная информация
    /// </summary>
    public string Comment { get; set; }

    public override async Task Execute()
    {
        QueueItem queueItem = null;
        
        while (queueItem == null)
        {
            if (ProcessResources.processesCancellationTokens[BlockConfiguration.processId].IsCancellationRequested)
                break;
            
            // The queue is looked up by name on every pass, so each retry reads the current
            // database row.
            var queue = await BlockConfiguration.dbContext.Queues.FirstOrDefaultAsync(f => f.Name == QueueName);
            
            queueItem = await BlockConfiguration.queuesService.GetQueueItemAsync(queue, Reference, Priority, Comment, false);
            if (queueItem != null)
            {
                // Any status other than Processing is treated as finished: the item gets an end
                // time and the Processed status.
                if (QueueElementStatusAfterReceiving == QueueItemStatus.Processing)
                {
                    queueItem.ProcessStartTime = DateTime.UtcNow;
                    queueItem.Status = QueueItemStatus.Processing;
                }
                else
                {
                    queueItem.ProcessEndTime = DateTime.UtcNow;
                    queueItem.Status = QueueItemStatus.Processed;
                    // The duration is measured in seconds since creation, and a SlaTotal that is
                    // null or zero skips the check. Example: an item created 100 seconds ago with
                    // SlaTotal 60 gives DurationTotal 100, which exceeds 60, so SlaTotalFailed is
                    // set.
                    queueItem.DurationTotal = (DateTime.UtcNow - queueItem.CreationTime).TotalSeconds;
                    if (queueItem.SlaTotal is > 0 && queueItem.DurationTotal > queueItem.SlaTotal)
                    {
                        queueItem.SlaTotalFailed = true;
                    }
                }
                
                // The item is handed to the queue service before the log record is written below.
                BlockConfiguration.queuesService.UpdateQueueItem(queueItem);
                
                // сохраняем результат
                var processHistoryRecord = await BlockConfiguration.processesService.GetActualProcessHistory(BlockConfiguration.processId);
                
                var targetProcessLog = processHistoryRecord.Logs.Where(w => w.BlockId == Id).OrderByDescending(o => o.StartTime).FirstOrDefault();
                // The keys Value and ItemID are the same names that GetOutParametersByPort reports
                // for the output port.
                targetProcessLog.DataResult = JsonConvert.SerializeObject(new
                {
                    Value = queueItem.Data,
                    ItemID = queueItem.Id
                });
                BlockConfiguration.dbContext.Update(targetProcessLog);
                await BlockConfiguration.dbContext.SaveChangesAsync();
            }
            else
            {
                try
                {
                    // A cancelled wait ends the loop with queueItem still null.
                    await Task.Delay(TimeSpan.FromSeconds(30), ProcessResources.processesCancellationTokens[BlockConfiguration.processId].Token);
                }
                catch (TaskCanceledException)
                {
                    break;
                }
            }
        }

        // The notification is sent once, after the loop. It is skipped when cancellation ended the
        // loop before an item was taken.
        if (queueItem != null)
            await BlockConfiguration.queuesService.NotifyQueueItemChanged(queueItem.Id);
    }
    
    public override  async Task<string> GetNextBlockId()
    {
        var nextConnection = Connections.FirstOrDefault(f => f.SourcePort.Type == PortType.Out);
        return nextConnection?.TargetBlockId;
    }
    
    public override string Validate()
    {
        if (String.IsNullOrEmpty(QueueName))
            return "QueueNotSpecified";

        return null;
    }
    
    public override List<string> GetOutParametersByPort(Port outPort)
    {
        // These names match the keys of the JSON that Execute stores in DataResult.
        if (outPort.Type == PortType.Out) return new() { "Value", "ItemID" };

        return new();
    }
}
