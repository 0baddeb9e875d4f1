/*
 * Starts every task block listed in InnerBlockIds, opening a log record for each. It then waits
 * until each one that started or was queued signals completion through
 * BlocksHelper.TaskCompletionSources. Blocks whose start reports any other status are not awaited.
 * StopBlockExecution stops the inner tasks whose latest history record is still in progress.
 * GetBlockParametersToFill collects the data and block parameters of all inner tasks.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Master.Database;
using Master.Models.Enums;

namespace Master.Processes.Implementation;

/// <summary>
/// Блок параллельного выполнения задач
/// </summary>
public class ParallelExecutionBlock:AbstractBlock
{
    /// <summary>
    /// Идентификаторы блоков-заданий которые необходимо выполнить параллельно
    /// </summary>
    public List<string> InnerBlockIds { get; set; }
    
    public override string Type => "parallelexecution";
    public override int Position => 2;
    public override string Group => "base";

    public override string Icon => "/Images/BPM/BlockIcons/parallel.svg";

    public override string Color => "#F4F4F4";

    protected override void InitProtected()
    {
        BlockName = Type;
        Ports = new List<Port>
        {
            new()
            {
                Position = PortPosition.Left,
                PortName = "leftIn",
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
    
    public override async Task Execute()
    {
        // The query is lazy, so Count and the foreach each re-run it against the process scheme.
        var taskBlocksToExecute = GetExecutedTaskBlocks();

        if (taskBlocksToExecute.Count() > 0)
        {
            var actualProcessHistory = await BlockConfiguration.processesService.GetActualProcessHistory(BlockConfiguration.processId);
            
            var blocksHelper = new BlocksHelper(BlockConfiguration);
            
            var innerTaskBlockAwaitingCompletionIds = new List<string>();
            
            foreach (var task in taskBlocksToExecute)
            {
                // Each inner block gets its own log record in the current process history before
                // it is started.
                await BlockConfiguration.processesService.StartBlockLog(BlockConfiguration.processId, actualProcessHistory.Id, task.Id, task.Type);

                // The completion source is keyed by block Id in a shared static map. It is set
                // before the start call, so a completion signalled while the task starts is not
                // lost. A fresh source also replaces one from an earlier pass.
                BlocksHelper.TaskCompletionSources[task.Id] = new TaskCompletionSource<bool>();
                
                var taskStartStatus = await blocksHelper.StartBlockTask(task.Id, task.TaskId, BlockConfiguration.processId, task.TaskParameters, Id);
                // Only Successed or AddedToQueue results are awaited; any other start result is
                // left out of the wait below.
                if (taskStartStatus == TaskStartStatus.Successed || taskStartStatus == TaskStartStatus.AddedToQueue)
                {
                    innerTaskBlockAwaitingCompletionIds.Add(task.Id);
                }
            }

            // Only the sources of blocks that started in this pass are taken from the shared map.
            // If there are none, WhenAll completes at once.
            await Task.WhenAll(BlocksHelper.TaskCompletionSources.Where(w => innerTaskBlockAwaitingCompletionIds.Contains(w.Key)).Select(s => s.Value.Task));
        }
    }
    
    public override async Task<string> GetNextBlockId()
    {
        var nextConnection = Connections.FirstOrDefault(f => f.SourcePort.Type == PortType.Out);
        
        return nextConnection?.TargetBlockId;
    }
    
    public override List<string> GetOutParametersByPort(Port outPort)
    {
        return new();
    }

    public override async Task StopBlockExecution()
    {
        var taskBlocksToExecute = GetExecutedTaskBlocks();
        if (taskBlocksToExecute != null && taskBlocksToExecute.Count() > 0)
        {
            foreach (var blockToExecute in taskBlocksToExecute)
            {
                // TaskId is parsed as an integer, and a non-numeric value throws FormatException.
                var task = await BlockConfiguration.tasksService.GetTaskByIdAsync(int.Parse(blockToExecute.TaskId), new[] { "TaskHistories" });
                var taskHistoryRecord = await BlockConfiguration.tasksService.GetActualTaskHistoryRecordAsync(task);
                // Only tasks whose latest history record is InProgress are stopped; the others are
                // left alone.
                if (taskHistoryRecord.Status == Status.InProgress)
                    await BlockConfiguration.tasksService.StopAsync(task.Id);
            }
        }
    }

    private IEnumerable<TaskBlock> GetExecutedTaskBlocks()
    {
        // Only ids in InnerBlockIds whose block has Type "task" are kept and cast to TaskBlock;
        // other ids are ignored.
        return BlockConfiguration.processScheme.Blocks.Where(w => InnerBlockIds.Contains(w.Id) && w.Type == "task").Select(s => (TaskBlock)s);
    }
    
    protected override List<BlockParameter> GetBlockParametersToFill()
    {
        var taskBlocksToExecute = GetExecutedTaskBlocks();

        var parametersToFill = new List<BlockParameter>();
        foreach (var taskToExecute in taskBlocksToExecute)
        {
            foreach (var taskParameter in taskToExecute.TaskParameters)
            {
                // Data parameters carry just the source Id, while block parameters also carry the
                // name of the source block's output. Other sources add nothing. The same parameter
                // can appear more than once when several inner tasks use it.
                if (taskParameter.Source == TaskParameterSource.Data)
                {
                    parametersToFill.Add(new BlockParameter
                    {
                        ParameterSource = ParameterSource.Data,
                        ParameterSourceId = taskParameter.SourceId
                    });
                }
                else if (taskParameter.Source == TaskParameterSource.Block)
                {
                    parametersToFill.Add(new BlockParameter
                    {
                        ParameterSource = ParameterSource.Block,
                        ParameterSourceId = taskParameter.SourceId,
                        ParameterName = taskParameter.BlockParameterName
                    });
                }
            }
        }

        return parametersToFill;
    }
}
