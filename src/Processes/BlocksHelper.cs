/*
 * Builds one prototype of every concrete block type when the class is first used, and hands out
 * copies of them by their Type string; ProcessSchemeConverter relies on this when it reads blocks
 * from JSON. An instance built around a BlockConfiguration starts the task behind a process block.
 * It first records the block's parent link, then asks the task service to start the task with
 * parameters taken from the configuration's requested parameters. If the start succeeds or is
 * queued, it links the newest task history row for that block into the process block log.
 */
using Master.Models;
using Master.Models.Enums;
using Master.Processes.Implementation;
using Master.SerializationTypes;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Master.Processes
{
    public class BlocksHelper
    {
        /// <summary>
        /// Supplies the process and task services, the database context and the RequestedParameters
        /// list that the instance methods read.
        /// </summary>
        private BlockConfiguration _blockConfiguration;

        //Only holds one instance of every block class
        internal static List<AbstractBlock> AllBlocks { get; }

        internal static Dictionary<string, TaskCompletionSource<bool>> TaskCompletionSources { get; } = new Dictionary<string, TaskCompletionSource<bool>>();

        static BlocksHelper()
        {
            AllBlocks = new List<AbstractBlock>();
            Assembly assembly = typeof(AbstractBlock).Assembly;
            // Every concrete AbstractBlock subclass in this assembly needs a public parameterless
            // constructor: otherwise GetConstructor returns null, Invoke throws, and the type
            // initializer fails for the whole class.
            Type[] types = assembly.GetTypes().Where(w => w.IsAbstract == false && typeof(AbstractBlock).IsAssignableFrom(w) && w != typeof(AbstractBlock)).ToArray();
            foreach (Type type in types)
            {
                AbstractBlock value = (AbstractBlock)type.GetConstructor(new Type[0]).Invoke(null);
                AllBlocks.Add(value);
            }
        }

        internal static AbstractBlock GetNewBlockByBlockType(string blockType)
        {
            // Matching is exact and case-sensitive; the JSON converter lower-cases its input
            // before calling here.
            AbstractBlock abstractBlock = AllBlocks.FirstOrDefault(x => x.Type == blockType);

            if (abstractBlock == null)
            {
                throw new Exception();
            }

            // Callers receive what Copy() returns, not the entry held in AllBlocks, which is
            // shared by all lookups.
            var blockToReturn = abstractBlock.Copy();

            return blockToReturn;
        }

        internal static AbstractBlock InitNewBlockByBlockType(string blockType)
        {
            AbstractBlock blockToReturn = GetNewBlockByBlockType(blockType);
            blockToReturn.Init();
            return blockToReturn;
        }

        public BlocksHelper(BlockConfiguration blockConfiguration)
        {
            _blockConfiguration = blockConfiguration;
        }

        public async Task<TaskStartStatus> StartBlockTask(string blockId, string taskId, int processId, List<TaskParameter> taskParameters, string parentBlockId = null)
        {
            var processHistory = await _blockConfiguration.processesService.GetActualProcessHistory(processId);

            if (parentBlockId != null)
            {
                await _blockConfiguration.processesService.SetParentBlockToProcessBlockLog(processHistory.Id, blockId, parentBlockId);
            }

            // taskId must be a decimal integer string, or int.Parse throws FormatException, after
            // the parent link has already been written.
            int taskIdInt = int.Parse(taskId);
            TaskStartStatus startStatus = await _blockConfiguration.tasksService.HandleTaskStartAsync(taskIdInt, StartType.Process, processId, blockId, PrepareParametersForSending(taskParameters));

            if (startStatus == TaskStartStatus.Succeed || startStatus == TaskStartStatus.AddedToQueue)
            {
                // If no row exists or its status is neither InProgress nor Succeed, the block log
                // is left as it is, but the start status is still returned.
                var taskHistory = await _blockConfiguration.dbContext.TasksHistory.Where(w => w.ProcessId == processId && w.ProcessBlockId == blockId).OrderByDescending(o => o.StartTime).FirstOrDefaultAsync();

                if (taskHistory != null)
                {
                    if (taskHistory.Status == Status.InProgress || taskHistory.Status == Status.Succeed)
                    {
                        await _blockConfiguration.processesService.UpdateProcessBlockLog(processHistory.Id, blockId, taskHistory.Id, parentBlockId);
                    }
                }
            }
            return startStatus;
        }

        private ParamsForSend PrepareParametersForSending(List<TaskParameter> taskParameters)
        {
            List<ComplexTaskParameters> paramList = new List<ComplexTaskParameters>();
            if (taskParameters != null)
            {
                foreach (TaskParameter item in taskParameters)
                {
                    string value = null;

                    if (item.Source == TaskParameterSource.Parameter)
                    {
                        // Backslashes are doubled, so C:\temp becomes C:\\temp; First throws
                        // InvalidOperationException if no requested parameter has this SourceId.
                        value = _blockConfiguration.RequestedParameters.First(f => f.ParameterSourceId == item.SourceId).Value.Replace(@"\", @"\\");
                    }
                    else if (item.Source == TaskParameterSource.Value)
                    {
                        value = item.SourceId.Replace(@"\", @"\\");
                    }
                    else if (item.Source == TaskParameterSource.Block)
                    {
                        // Block sources must match on both the source id and the parameter name.
                        value = _blockConfiguration.RequestedParameters.First(f => f.ParameterSourceId == item.SourceId && f.ParameterName == item.BlockParameterName).Value.Replace(@"\", @"\\");
                    }

                    var pr = new ComplexTaskParameters
                    {
                        Name = item.Name,
                        DataType = item.Type,
                        Value = value
                    };
                    paramList.Add(pr);
                }
            }

            // A null input list yields an empty TaskParameters list, and sources other than the
            // three handled leave Value null.
            ParamsForSend parameters = new ParamsForSend
            {
                TaskParameters = paramList,
            };
            return parameters;
        }
    }
}
