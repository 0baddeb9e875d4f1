/*
 * Runs stored process schemes block by block and records each run and each block step in the
 * database, pushing progress events to SignalR clients. Execute reads the scheme JSON and
 * registers a cancellation source keyed by process id that StopAsync can trigger. It then walks
 * from the block after the start block, filling each block's inputs from data records or from
 * earlier block outputs of the same run. Other methods validate and repair schemes, list processes
 * with their latest run, match e-mailed confirmation answers to waiting confirmation blocks, and
 * keep per-process reference counts of the tasks and data a scheme uses.
 */
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using MailKit;
using MailKit.Net.Imap;
using Master.Hubs;
using Master.Models;
using Master.Models.Enums;
using Master.Processes;
using Microsoft.AspNetCore.SignalR;
using NLog;

namespace Master.Services;

using System;
using System.Threading;
using System.Threading.Tasks;
using Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Processes.Implementation;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Hangfire;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using ViewModels;

public class ProcessesService
{
    /// <summary>
    /// One context instance serves every method here and is also handed to blocks through
    /// BlockConfiguration, so blocks and this service track and save entities through the same
    /// context.
    /// </summary>
    private readonly RobotizationDbContextBase _db;
    private readonly TasksService _tasksService;
    private readonly QueuesService _queuesService;
    private readonly NotificationService _notificationService;
    /// <summary>
    /// Used only by the three Notify methods at the end, which all broadcast to the executing-block
    /// observers group.
    /// </summary>
    private readonly IHubContext<DataEventHub> _databaseHubContext;
    private readonly ILogger<ProcessesService> _logger;

    public ProcessesService(DbContextInstance dbContextInstance, TasksService tasksService,
        QueuesService queuesService, NotificationService notificationService,
        IHubContext<DataEventHub> databaseHubContext, ILogger<ProcessesService> logger)
    {
        _db = dbContextInstance.GetRobotizationDbContext();
        _tasksService = tasksService;
        _queuesService = queuesService;
        _notificationService = notificationService;
        _databaseHubContext = databaseHubContext;
        _logger = logger;
    }

    /// <summary>
    /// Hangfire does not retry this job when it fails, so a failed run stays failed instead of
    /// starting the process again.
    /// </summary>
    [AutomaticRetry(Attempts = 0)]
    public async Task Execute(int processId, StartType startType = StartType.Manually)
    {
        var process = await _db.Processes.FirstOrDefaultAsync(x => x.Id == processId);
        var scheme =
            JsonConvert.DeserializeObject<ProcessScheme>(process.Scheme,
                new ProcessSchemeConverter());

        // A history row still in progress means a run is already active, and this call then does
        // nothing; if that lookup itself throws, it returns null and the run goes ahead.
        var runningProcessHistory = await GetActualProcessHistory(processId);
        if (runningProcessHistory != null)
        {
            return;
        }

        // This one configuration object is given to every block in the run, and ExecuteBlock and
        // FillBlockInputParameters update it before each block executes.
        var blockConfiguration = new BlockConfiguration()
        {
            dbContext = _db,
            processesService = this,
            tasksService = _tasksService,
            queuesService = _queuesService,
            notificationService = _notificationService,
            processId = processId,
            processScheme = scheme,
        };

        // The entry is replaced, not added, so a new run overwrites any source left under the same
        // id; StopAsync and ExecuteBlock look it up by process id.
        ProcessResources.processesCancellationTokens[processId] = new CancellationTokenSource();
        // The start block is found by a case-insensitive type match; if its next block id is null
        // the method returns before any history row is written.
        var startBlock = scheme.Blocks.FirstOrDefault(x => x.Type.ToLower() == "start");
        var currentBlockId = await startBlock.GetNextBlockId();
        if (currentBlockId == null)
        {
            return;
        }

        var actualProcessHistory = await ProcessHistoryWriteStart(processId, startType);

        var resultStatus = Status.Succeed;
        string resultMessage = null;
        // Each pass runs one block and moves to the id it returns. The loop ends on a null id, on
        // cancellation, or on the first exception, which marks the run Failed and keeps only its
        // message.
        while (currentBlockId != null)
        {
            // Checked before each block so a stop requested between blocks ends the run without
            // starting the next one.
            if (ProcessResources.processesCancellationTokens.ContainsKey(processId) &&
                ProcessResources.processesCancellationTokens[processId].IsCancellationRequested)
            {
                resultStatus = Status.Canceled;
                break;
            }

            try
            {
                currentBlockId =
                    await ExecuteBlock(scheme, processId, currentBlockId, actualProcessHistory, blockConfiguration);
            }
            catch (TaskCanceledException)
            {
                resultStatus = Status.Canceled;
                break;
            }
            catch (Exception e)
            {
                resultStatus = Status.Failed;
                resultMessage = e.Message;
                break;
            }
        }

        // Even when the loop ended normally, a cancellation requested during the last block still
        // turns the result into Canceled. The source is then disposed and removed so the next run
        // of this process starts with a new one.
        if (ProcessResources.processesCancellationTokens.ContainsKey(processId))
        {
            var cancellationTokenSource = ProcessResources.processesCancellationTokens[processId];
            if (cancellationTokenSource.IsCancellationRequested)
            {
                resultStatus = Status.Canceled;
            }

            cancellationTokenSource.Dispose();
            ProcessResources.processesCancellationTokens.Remove(processId);
        }

        await FinishProcessHistory(actualProcessHistory, resultStatus, resultMessage);
    }

    /// <summary>
    /// Handles one step: it writes a start log, fills the block's inputs, runs it and closes the
    /// log. It returns the next block id, or null when the run was cancelled during the block.
    /// </summary>
    private async Task<string> ExecuteBlock(ProcessScheme scheme, int processId, string blockId,
        ProcessHistory actualProcessHistory, BlockConfiguration blockConfiguration)
    {
        var executingBlock = scheme.Blocks.FirstOrDefault(x => x.Id == blockId);
        // The log row is saved before the block runs, so FinishBlockLog, UpdateProcessBlockLog and
        // SetParentBlockToProcessBlockLog can find it by history id and block id while the block
        // executes.
        await StartBlockLog(processId, actualProcessHistory.Id, executingBlock.Id, executingBlock.Type);

        executingBlock.BlockConfiguration = blockConfiguration;
        await FillBlockInputParameters(executingBlock, actualProcessHistory, scheme);

        try
        {
            // If Execute throws, the exception reaches the loop in Execute and FinishBlockLog is
            // skipped, so that block's log keeps no EndTime.
            await executingBlock.Execute();
        }
        catch (Exception)
        {
            throw;
        }

        await FinishBlockLog(actualProcessHistory.Id, blockId);

        // Indexes the dictionary directly, relying on Execute having registered the source before
        // the loop.
        if (ProcessResources.processesCancellationTokens[processId].IsCancellationRequested)
        {
            return null;
        }

        var currentBlockId = await executingBlock.GetNextBlockId();

        return currentBlockId;
    }

    /// <summary>
    /// Sets Value on each parameter the block asks for, then hands the whole list to the block
    /// through RequestedParameters. Data-sourced parameters come from one query over the requested
    /// data ids, and block-sourced parameters come from the latest log of the source block in this
    /// run.
    /// </summary>
    private async Task FillBlockInputParameters(AbstractBlock executingBlock, ProcessHistory processHistory,
        ProcessScheme scheme)
    {
        var paramsToFill = executingBlock.GetParametersToFill();

        var dataParameters = paramsToFill.Where(w => w.ParameterSource == ParameterSource.Data);
        // ParameterSourceId must hold an integer for data parameters, or int.Parse throws and the
        // block fails.
        var requestedDataIds = dataParameters.Select(s => int.Parse(s.ParameterSourceId)).ToArray();
        var dataArr = await _db.Data
            .Where(w => requestedDataIds.Contains(w.Id))
            .ToArrayAsync();
        foreach (var param in dataParameters)
        {
            var dataItem = dataArr.FirstOrDefault(f => f.Id == int.Parse(param.ParameterSourceId));

            // A data id with no matching row leaves that parameter's Value as it was.
            if (dataItem != null)
            {
                // Secure data and auth credentials are stored encrypted, so their values pass
                // through the tasks service's decryption before reaching the block.
                if (dataItem.Type == DataType.SecureData || dataItem.Type == DataType.AuthCredential)
                {
                    param.Value = _tasksService.GetDecryptedValue(dataItem.Value);
                }
                else
                {
                    param.Value = dataItem.Value;
                }
            }
        }

        var blockParameters = paramsToFill.Where(w => w.ParameterSource == ParameterSource.Block);

        // Parameters are grouped by source block so each source block's log is read once. For
        // example, two parameters both from block b1 cost one query and one GetOutParameterResults
        // call.
        foreach (var sourceGroup in blockParameters.GroupBy(g => g.ParameterSourceId))
        {
            // Only logs of the current history count, and the newest one wins when a block ran
            // several times in this run. TaskHistory is included so the source block can read its
            // task results.
            var processLog = await _db.ProcessesLog.Include(i => i.TaskHistory)
                .Where(w => w.ProcessHistoryId == processHistory.Id && w.BlockId == sourceGroup.Key)
                .OrderByDescending(o => o.StartTime).FirstOrDefaultAsync();
            var block = scheme.Blocks.First(f => f.Id == sourceGroup.Key);
            if (processLog != null)
            {
                var values = await block.GetOutParameterResults(processLog, sourceGroup.Select(s => s.ParameterName));
                foreach (var parameter in sourceGroup)
                {
                    // The source block must return a dictionary entry for every requested name, or
                    // this indexer throws.
                    parameter.Value = values[parameter.ParameterName];
                }
            }
            else
            {
                // A source block that has not run yet in this history yields empty strings instead
                // of leaving values from an earlier fill.
                foreach (var parameter in sourceGroup)
                {
                    parameter.Value = "";
                }
            }
        }

        executingBlock.BlockConfiguration.RequestedParameters = paramsToFill;
    }

    /// <summary>
    /// Appends, without clearing, the ids of tasks and data referenced by task blocks. Duplicates
    /// are kept on purpose, because AddProcessData and AddProcessTasks count repeats into
    /// ReferenceCount. Blocks of other types add nothing, and non-numeric ids make int.Parse throw.
    /// </summary>
    public void GetProcessDependencies(string processScheme, ref List<int> taskIds, ref List<int> dataIds)
    {
        ProcessScheme data =
            JsonConvert.DeserializeObject<ProcessScheme>(processScheme, new ProcessSchemeConverter());

        foreach (AbstractBlock block in data.Blocks)
        {
            if (block is TaskBlock)
            {
                if ((block as TaskBlock).TaskId != null)
                {
                    taskIds.Add(int.Parse((block as TaskBlock).TaskId));
                }

                if ((block as TaskBlock).TaskParameters != null)
                {
                    foreach (var taskParameter in (block as TaskBlock).TaskParameters)
                    {
                        // Only task parameters sourced from data with a non-empty source id count
                        // as data dependencies.
                        if (taskParameter.Source == TaskParameter.TaskParameterSource.Data &&
                            !String.IsNullOrEmpty(taskParameter.SourceId))
                        {
                            dataIds.Add(int.Parse(taskParameter.SourceId));
                        }
                    }
                }
            }
        }
    }

    public List<BlockValidationResult> ValidateProcessScheme(string schemeJson)
    {
        var processScheme = JsonConvert.DeserializeObject<ProcessScheme>(schemeJson, new ProcessSchemeConverter());
        return processScheme.Validate();
    }

    /// <summary>
    /// Saving right after adding gives the new row its database Id. ExecuteBlock uses that Id for
    /// every block log of the run.
    /// </summary>
    private async Task<ProcessHistory> ProcessHistoryWriteStart(int processId, StartType startType)
    {
        var prHistory = new ProcessHistory
        {
            ProcessId = processId,
            Status = Status.InProgress,
            StartType = startType,
            StartTime = DateTime.UtcNow
        };

        var writeProcessHistory = await _db.AddAsync(prHistory);
        await _db.SaveChangesAsync();
        await NotifyProcessHistoryChangedAsync(processId);

        return writeProcessHistory.Entity;
    }

    /// <summary>
    /// Finds the run still marked InProgress, with its process and block logs loaded. Execute and
    /// StopAsync use it, and any exception is logged and turned into null, which both callers read
    /// as no run active.
    /// </summary>
    public async Task<ProcessHistory> GetActualProcessHistory(int processId)
    {
        try
        {
            var result = await _db.ProcessesHistorie.Include(i => i.Process).Include(i => i.Logs).FirstOrDefaultAsync(
                x => x.ProcessId == processId && x.Status == Status.InProgress);
            return result;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "An exception occured while getting actual process history");
            return null;
        }
    }

    /// <summary>
    /// Closes a run by setting its status, UTC end time and message. It then sends the
    /// history-changed event followed by the finished event.
    /// </summary>
    public async Task FinishProcessHistory(ProcessHistory prHistory, Status status, string message = null)
    {
        prHistory.Status = status;
        prHistory.EndTime = DateTime.UtcNow;
        prHistory.Message = message;

        _db.Update(prHistory);
        await _db.SaveChangesAsync();
        await NotifyProcessHistoryChangedAsync(prHistory.ProcessId);
        await NotifyProcessFinishedAsync(prHistory.ProcessId);
    }

    /// <summary>
    /// Records the start of one block execution and tells clients to highlight that block.
    /// </summary>
    public async Task StartBlockLog(int processId, int prHistoryId, string blockId, string blockType)
    {
        var processLog = new ProcessLog
        {
            ProcessHistoryId = prHistoryId,
            StartTime = DateTime.UtcNow,
            BlockId = blockId,
            BlockType = blockType,
        };

        await _db.AddAsync(processLog);
        await _db.SaveChangesAsync();
        await NotifyBlockExecutingAsync(processId, blockId);
    }

    public async Task FinishBlockLog(int prHistoryId, string blockId)
    {
        // The newest log wins because a block can run more than once in one run.
        var prLog = await _db.ProcessesLog.Where(log => log.ProcessHistoryId == prHistoryId && log.BlockId == blockId)
            .OrderByDescending(o => o.StartTime).FirstOrDefaultAsync();
        // Reloading replaces the tracked entity with the stored row before EndTime is set, so the
        // save writes the database values plus the new end time.
        await _db.Entry(prLog).ReloadAsync();
        prLog.EndTime = DateTime.UtcNow;
        await _db.SaveChangesAsync();
    }

    /// <summary>
    /// Links the newest log of a block in a run to a task history. Leaving parentBlockId at its
    /// default writes null over any parent already set.
    /// </summary>
    public async Task UpdateProcessBlockLog(int prHistoryId, string blockId, int taskHistoryId,
        string parentBlockId = null)
    {
        var prLog = await _db.ProcessesLog.Where(log => log.ProcessHistoryId == prHistoryId && log.BlockId == blockId)
            .OrderByDescending(o => o.StartTime).FirstOrDefaultAsync();
        prLog.TaskHistoryId = taskHistoryId;
        prLog.ParentBlockId = parentBlockId;
        _db.Update(prLog);
        await _db.SaveChangesAsync();
    }

    public async Task SetParentBlockToProcessBlockLog(int prHistoryId, string blockId, string parentBlockId)
    {
        var prLog = await _db.ProcessesLog.Where(log => log.ProcessHistoryId == prHistoryId && log.BlockId == blockId)
            .OrderByDescending(o => o.StartTime).FirstOrDefaultAsync();
        prLog.ParentBlockId = parentBlockId;
        _db.Update(prLog);
        await _db.SaveChangesAsync();
    }

    /// <summary>
    /// Builds the process list in memory, so the returned IQueryable runs further queries in memory
    /// rather than in the database.
    /// </summary>
    public async Task<IQueryable<ProcessElementViewModel>> GetActualProcessList()
    {
        var processList = new List<ProcessElementViewModel>();

        var process = await _db.Processes.Where(w => !w.IsDeleted).Select(s => new
        {
            Id = s.Id,
            Name = s.Name,
            CreateDate = s.CreateDate,
            ActualProcessHistory = s.ProcessHistories.FirstOrDefault(f => f.Id == s.ProcessHistories.Max(m => m.Id)),
        }).ToArrayAsync();

        foreach (var p in process)
        {
            var processElementVM = new ProcessElementViewModel
            {
                Id = p.Id,
                Name = p.Name,
                CreationDate = p.CreateDate,

                Process = new Process
                {
                    Name = p.Name,
                    CreateDate = p.CreateDate,
                },
            };

            if (p.ActualProcessHistory != null)
            {
                processElementVM.ActualProcessHistoryId = p.ActualProcessHistory.Id;
                processElementVM.Status = p.ActualProcessHistory.Status;
                // An active run shows when it started, and a finished run shows when it ended.
                // Processes never run get NotActive and no history id.
                if (p.ActualProcessHistory.Status == Status.InProgress)
                {
                    processElementVM.StatusTime = p.ActualProcessHistory.StartTime;
                }
                else
                {
                    processElementVM.StatusTime = p.ActualProcessHistory.EndTime;
                }
            }
            else
            {
                processElementVM.Status = Status.NotActive;
            }

            processList.Add(processElementVM);
        }

        return processList.AsQueryable();
    }

    /// <summary>
    /// Stops an active run. It marks the history Canceled first, then signals the cancellation
    /// source that Execute's loop and ExecuteBlock check. Last, it asks the block of the last log
    /// in the loaded logs to stop its own work. Nothing happens when no run is in progress.
    /// </summary>
    public async Task StopAsync(int processId)
    {
        var process = await _db.Processes.FirstOrDefaultAsync(x => x.Id == processId);
        var scheme =
            JsonConvert.DeserializeObject<ProcessScheme>(process.Scheme,
                new ProcessSchemeConverter());

        ProcessHistory processHistory = await GetActualProcessHistory(processId);
        if (processHistory == null)
        {
            return;
        }
        await FinishProcessHistory(processHistory, Status.Canceled, null);

        var canceledBlockId = processHistory.Logs.Last().BlockId;
        // Unlike the configuration in Execute, queuesService and notificationService are left
        // unset on this one, so StopBlockExecution sees them as null.
        var blockConfiguration = new BlockConfiguration()
        {
            dbContext = _db,
            processesService = this,
            tasksService = _tasksService,
            processId = processId,
            processScheme = scheme,
        };
        var canceledBlock = scheme.Blocks.First(f => f.Id == canceledBlockId);


        // The source exists only while Execute is running for this process, so a stop without a
        // live run just closes the history and calls the block's stop.
        if (ProcessResources.processesCancellationTokens.ContainsKey(processId))
        {
            var cts = ProcessResources.processesCancellationTokens[processId];
            cts.Cancel();
        }

        canceledBlock.BlockConfiguration = blockConfiguration;
        await canceledBlock.StopBlockExecution();
        // FinishProcessHistory above has already sent this event, so clients get it twice on a
        // stop, and can get it again when Execute's loop ends.
        await NotifyProcessFinishedAsync(processId);
    }

    /// <summary>
    /// Rewrites the scheme JSON in place. Port colours are taken from a freshly created block of
    /// the same type, and that fresh block's ports that the stored block lacks are added. Enums are
    /// written as strings.
    /// </summary>
    public void UpdateProcessScheme(Process process)
    {
        var processSchema = JsonConvert.DeserializeObject<ProcessScheme>(process.Scheme, new ProcessSchemeConverter());

        // user friendly colours of block
        var blockTypesInProcessScheme = new Dictionary<string, AbstractBlock>();
        foreach (var block in processSchema.Blocks)
        {
            if (!blockTypesInProcessScheme.ContainsKey(block.Type))
            {
                // One template block is built per block type and reused for later blocks of that
                // type.
                blockTypesInProcessScheme[block.Type] = BlocksHelper.InitNewBlockByBlockType(block.Type);
            }


            var blockFromMemory = blockTypesInProcessScheme[block.Type];

            foreach (var port in block.Ports)
            {
                // A stored port matches the first template port whose name is a prefix of it. For
                // example, a stored port named portA2 takes the colour of a template port portA; a
                // stored port with a null name matches nothing.
                var foundPortFromMEmory = blockFromMemory.Ports.Where(w => port.PortName != null)
                    .FirstOrDefault(f => port.PortName.StartsWith(f.PortName)); // lookup by startsWith

                // the one from memory has the correct color for sure, or null
                if (foundPortFromMEmory != null)
                {
                    port.Color = foundPortFromMEmory.Color;
                }
            }

            // add missing ports
            if (block.Ports.All(a => a.PortName != null))
            {
                var missingPorts = blockFromMemory.Ports.Where(w => !block.Ports.Any(a => a.PortName.StartsWith(w.PortName)));
                if (missingPorts.Count() > 0)
                {
                    block.Ports.AddRange(missingPorts); // add missing
                }
            }
        }

        process.Scheme = JsonConvert.SerializeObject(value: processSchema
            , new StringEnumConverter()
        );
    }

    /// <summary>
    /// Looks for e-mailed answers to confirmation blocks that are waiting. It stores each answer in
    /// that block's log as DataResult and saves them all at once. The IMAP connection is opened
    /// only when at least one run is waiting.
    /// </summary>
    public async Task GetEmailConfirmationAnswers()
    {
        var runningProcesses = await _db.ProcessesHistorie.Include(i => i.Process)
            .Where(w => w.Status == Status.InProgress).Select(s => new
            {
                processHistoryId = s.Id,
                processId = s.ProcessId,
                scheme = s.Process.Scheme
            }).ToArrayAsync();
        
        var activeProcessHistoryIds = runningProcesses.Select(s => s.processHistoryId).ToArray();
        // Logs of all active runs are loaded, and only the newest log per run is kept. A run
        // counts as waiting only if that newest log's type is exactly "confirmation".
        var logs = (await _db.ProcessesLog.Where(w => activeProcessHistoryIds.Contains(w.ProcessHistoryId))
                .ToArrayAsync())
            .GroupBy(g => g.ProcessHistoryId)
            .Select(s => s.OrderByDescending(o => o.StartTime).First()).Where(w => w.BlockType == "confirmation")
            .ToArray();

        if (logs.Length > 0)
        {
            ImapClient client = await _notificationService.GetImapClient();
            try
            {
                var inbox = client.Inbox;
                await inbox.OpenAsync(MailKit.FolderAccess.ReadWrite);
                foreach (var log in logs)
                {
                    // The returned pair, when not null, carries the sender address as Key and the
                    // answer as Value, looked up by this log's id.
                    var confirmationPath = await _notificationService.GetConfirmationPathFromEmail(inbox, log.Id);
                    if (confirmationPath is { } value)
                    {
                        var process = runningProcesses.First(f => f.processHistoryId == log.ProcessHistoryId);
                        var processScheme =
                            JsonConvert.DeserializeObject<ProcessScheme>(process.scheme, new ProcessSchemeConverter());
                        var confirmationBlock =
                            processScheme.Blocks.FirstOrDefault(f => f is ConfirmationBlock && f.Id == log.BlockId) as ConfirmationBlock;
                        // The answer is accepted only when its address matches the block's
                        // recipient, compared without regard to case.
                        if (confirmationBlock != null &&
                            confirmationBlock.RecipientEmail.ToLower() == value.Key.ToLower())
                        {
                            log.DataResult = value.Value;
                            _db.Update(log);
                        }
                    }
                }

                // Changes are saved before the disconnect, and the finally block disposes the
                // client even when reading mail or saving throws.
                await _db.SaveChangesAsync();
                await client.DisconnectAsync(true);
                inbox = null;
            }
            finally
            {
                client.Dispose();
                client = null;
            }
        }
    }

    /// <summary>
    /// Inserts one row per distinct data id, counting repeats. For example, ids [3, 3, 7] become
    /// data 3 with count 2 and data 7 with count 1.
    /// </summary>
    public async Task AddProcessData(int processId, List<int> dataIds)
    {
        var processData = new List<ProcessData>();
        var groupedIds = dataIds.GroupBy(x => x).Select(id => new { Id = id.Key, Count = id.Count() });
        foreach (var data in groupedIds)
        {
            processData.Add(new ProcessData
            {
                ProcessId = processId,
                DataId = data.Id,
                ReferenceCount = data.Count
            });
        }

        _db.ProcessData.AddRange(processData);
        await _db.SaveChangesAsync();
    }

    /// <summary>
    /// Does the same as AddProcessData for task ids, one row per distinct task with its repeat
    /// count.
    /// </summary>
    public async Task AddProcessTasks(int processId, List<int> taskIds)
    {
        var processTasks = new List<ProcessTasks>();
        var groupedIds = taskIds.GroupBy(x => x).Select(id => new { Id = id.Key, Count = id.Count() });
        foreach (var task in groupedIds)
        {
            processTasks.Add(new ProcessTasks
            {
                ProcessId = processId,
                TaskId = task.Id,
                ReferenceCount = task.Count
            });
        }

        _db.ProcessTasks.AddRange(processTasks);
        await _db.SaveChangesAsync();
    }

    /// <summary>
    /// Deletes every data and task reference row of the process in one save.
    /// </summary>
    public async Task RemoveProcessDependenciesByProcessId(int processId)
    {
        var processData = await _db.ProcessData.Where(x => x.ProcessId == processId).ToArrayAsync();
        var processTasks = await _db.ProcessTasks.Where(x => x.ProcessId == processId).ToArrayAsync();

        var countData = processData.Count();
        var countTasks = processTasks.Count();

        if (countData > 0)
        {
            _db.ProcessData.RemoveRange(processData);
        }

        if (countTasks > 0)
        {
            _db.ProcessTasks.RemoveRange(processTasks);
        }

        await _db.SaveChangesAsync();
    }

    /// <summary>
    /// Syncs the stored task references with a new id list. Ids not yet stored are added, stored
    /// ids missing from the list are removed, and counts that differ are updated. For example,
    /// stored {4: 1, 9: 2} and new list [4, 4, 5] become 4 updated to 2, 5 added with 1, and 9
    /// removed.
    /// </summary>
    public async Task ApplyProcessTaskChanges(int processId, List<int> updatedTaskIds)
    {
        var processTasks = await _db.ProcessTasks.Where(x => x.ProcessId == processId).ToArrayAsync();
        var tasksToAdd = new List<ProcessTasks>();
        var tasksToRemove = new List<ProcessTasks>();
        var tasksToUpdate = new List<ProcessTasks>();

        // This grouping is deferred, so it is computed again on each use in both loops below.
        var groupedupdatedTaskIds = updatedTaskIds.GroupBy(x => x).Select(id => new { DataId = id.Key, Count = id.Count() });
        foreach (var groupedTaskId in groupedupdatedTaskIds)
        {
            var processTask = processTasks.FirstOrDefault(x => x.TaskId == groupedTaskId.DataId);
            if (processTask == null)
            {
                tasksToAdd.Add(new ProcessTasks
                {
                    ProcessId = processId,
                    TaskId = groupedTaskId.DataId,
                    ReferenceCount = groupedTaskId.Count
                });
            }
        }

        foreach (var processTask in processTasks)
        {
            var updatedTask = groupedupdatedTaskIds.FirstOrDefault(x => x.DataId == processTask.TaskId);

            if (updatedTask == null)
            {
                tasksToRemove.Add(processTask);
            }
            else if (updatedTask.Count != processTask.ReferenceCount)
            {
                processTask.ReferenceCount = updatedTask.Count;
                tasksToUpdate.Add(processTask);
            }
        }

        if (tasksToUpdate.Count > 0)
        {
            _db.ProcessTasks.UpdateRange(tasksToUpdate);
        }

        if (tasksToRemove.Count > 0)
        {
            _db.ProcessTasks.RemoveRange(tasksToRemove);
        }

        if (tasksToAdd.Count > 0)
        {
            _db.ProcessTasks.AddRange(tasksToAdd);
        }

        await _db.SaveChangesAsync();
    }

    /// <summary>
    /// Applies the same add, remove and update diff as ApplyProcessTaskChanges to the process's
    /// data references.
    /// </summary>
    public async Task ApplyProcessDataChanges(int processId, List<int> updatedDataIds)
    {
        var processData = await _db.ProcessData.Where(x => x.ProcessId == processId).ToArrayAsync();
        var dataToAdd = new List<ProcessData>();
        var dataToRemove = new List<ProcessData>();
        var dataToUpdate = new List<ProcessData>();

        var groupedUpdatedDataIds = updatedDataIds.GroupBy(x => x).Select(id => new { DataId = id.Key, Count = id.Count() });
        foreach (var groupedDataId in groupedUpdatedDataIds)
        {
            var processDataItem = processData.FirstOrDefault(x => x.DataId == groupedDataId.DataId);
            if (processDataItem == null)
            {
                dataToAdd.Add(new ProcessData
                {
                    ProcessId = processId,
                    DataId = groupedDataId.DataId,
                    ReferenceCount = groupedDataId.Count
                });
            }
        }

        foreach (var processDataItem in processData)
        {
            // Despite its name, updatedTask holds the grouped data id and its count from the new
            // list.
            var updatedTask = groupedUpdatedDataIds.FirstOrDefault(x => x.DataId == processDataItem.DataId);
            if (updatedTask == null)
            {
                dataToRemove.Add(processDataItem);
            }
            else if (updatedTask.Count != processDataItem.ReferenceCount)
            {
                processDataItem.ReferenceCount = updatedTask.Count;
                dataToUpdate.Add(processDataItem);
            }
        }

        if (dataToUpdate.Count > 0)
        {
            _db.ProcessData.UpdateRange(dataToUpdate);
        }

        if (dataToRemove.Count > 0)
        {
            _db.ProcessData.RemoveRange(dataToRemove);
        }

        if (dataToAdd.Count > 0)
        {
            _db.ProcessData.AddRange(dataToAdd);
        }

        await _db.SaveChangesAsync();
    }

    /// <summary>
    /// Notify client that some block is executing now
    /// </summary>
    private async Task NotifyBlockExecutingAsync(int processId, string blockId)
    {
        // The method names sent here are the client-side handler names, so renaming them breaks
        // the clients listening in this group.
        await _databaseHubContext.Clients.Group(DataEventHub.Group_ExecutingBlockObservers)
            .SendAsync("HighlightExecutingBlock", processId, blockId);
    }

    /// <summary>
    /// Notify client that a process finished
    /// </summary>
    public async Task NotifyProcessFinishedAsync(int processId)
    {
        await _databaseHubContext.Clients.Group(DataEventHub.Group_ExecutingBlockObservers)
            .SendAsync("FinishProcessExecuting", processId);
    }

    /// <summary>
    /// Notify client some process was run to update process history block on process detail
    /// </summary>
    /// <param name="processId"></param>
    private async Task NotifyProcessHistoryChangedAsync(int processId)
    {
        await _databaseHubContext.Clients.Group(DataEventHub.Group_ExecutingBlockObservers)
            .SendAsync("ProcessHistoryUpdate", processId);
    }
}
