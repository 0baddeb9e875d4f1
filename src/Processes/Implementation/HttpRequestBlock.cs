/*
 * Sends one HTTP request built from the block settings and saves the response body, numeric status
 * code and response headers as JSON in the newest log record of this block. Query parameters come
 * either from static values or from outputs of earlier blocks. The block-sourced ones are declared
 * by GetBlockParametersToFill and read back in Execute from
 * BlockConfiguration.RequestedParameters, matched by source block Id and parameter name. GET,
 * POST, PUT and DELETE are sent with the process cancellation token, and POST and PUT carry
 * RequestBody with the selected content type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Master.Database;
using Newtonsoft.Json;
using static System.String;

namespace Master.Processes.Implementation;

public class HttpRequestBlock : AbstractBlock
{
    public override string Type => "httprequest";
    public override int Position => 5;
    public override string Group => "base";

    public override string Icon => "/Images/BPM/BlockIcons/http_request.svg";

    public override string Color => "#D9FFFC";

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
    /// Адрес запроса
    /// </summary>
    public string RequestUri { get; set; }
    
    /// <summary>
    /// Метод запроса
    /// </summary>
    public HttpRequestMethod RequestMethod { get; set; }
    
    /// <summary>
    /// Время ожидания ответа в секундах (0 - бесконечное время ожидания)
    /// </summary>
    public double? RequestTimeout { get; set; }
    
    /// <summary>
    /// Content-type пересылаемых данных
    /// </summary>
    public ContentType ContentType { get; set; }
    
    /// <summary>
    /// Тело запроса
    /// </summary>
    public string RequestBody { get; set; }

    /// <summary>
    /// Параметры запроса
    /// </summary>
    public List<HttpRequestParameter> RequestParameters { get; set; }
    
    public override async Task Execute()
    {
        // A missing, zero or negative timeout means no limit. For example, 15 gives a 15-second
        // client timeout, while 0 gives Timeout.InfiniteTimeSpan.
        var timeout = (RequestTimeout.HasValue && RequestTimeout.Value > 0)
            ? TimeSpan.FromSeconds(RequestTimeout.Value)
            : Timeout.InfiniteTimeSpan;
        
        HttpClient httpClient = new()
        {
            Timeout = timeout
        };
        var uri = RequestUri;
        if (RequestParameters != null && RequestParameters.Count > 0)
        {
            // Assigning Query below replaces any query string already in RequestUri, so only
            // RequestParameters end up in the final address.
            var uriBuilder = new UriBuilder(RequestUri);
            // Parsing an empty string yields an empty collection whose ToString URL-encodes the
            // pairs; for example a=1 and b="x y" become a=1&b=x+y. If a Name is repeated, only its
            // last value is kept.
            var query = HttpUtility.ParseQueryString(Empty);
            foreach (var param in RequestParameters)
            {
                if (param.Source == HttpRequestParameterSource.Static)
                    query[param.Name] = param.Value;
                else
                    query[param.Name] = BlockConfiguration.RequestedParameters
                        .First(f => f.ParameterSourceId == param.SourceBlockId
                                        && f.ParameterName == param.SourceBlockParameterName)
                        .Value;
            }

            uriBuilder.Query = query.ToString();
            uri = uriBuilder.ToString();
        }

        HttpResponseMessage response = null;
        if (RequestMethod == HttpRequestMethod.Get)
        {
            response = await httpClient.GetAsync(uri, ProcessResources.processesCancellationTokens[BlockConfiguration.processId].Token);
        }
        else if (RequestMethod is HttpRequestMethod.Post or HttpRequestMethod.Put)
        {
            string contentType = null;
            // Content types other than these three leave the media type null.
            if (ContentType == Implementation.ContentType.ApplicationJson)
                contentType = "application/json";
            else if (ContentType == Implementation.ContentType.ApplicationXml)
                contentType = "application/xml";
            else if (ContentType == Implementation.ContentType.TextXml)
                contentType = "text/xml";
            
            var content = new StringContent(RequestBody, Encoding.UTF8, contentType);
            if (RequestMethod == HttpRequestMethod.Post)
            {
                response = await httpClient.PostAsync(uri, content, ProcessResources.processesCancellationTokens[BlockConfiguration.processId].Token);
            }
            else
            {
                response = await httpClient.PutAsync(uri, content, ProcessResources.processesCancellationTokens[BlockConfiguration.processId].Token);
            }
        }
        else if (RequestMethod == HttpRequestMethod.Delete)
        {
            response = await httpClient.DeleteAsync(uri, ProcessResources.processesCancellationTokens[BlockConfiguration.processId].Token);
        }
        
        // сохраняем результат
        var processHistoryRecord = await BlockConfiguration.processesService.GetActualProcessHistory(BlockConfiguration.processId);
        
        var targetProcessLog = processHistoryRecord.Logs.Where(w => w.BlockId == Id).OrderByDescending(o => o.StartTime).FirstOrDefault();
        // StatusCode is stored as the decimal code as text, so 404 becomes "404". Headers holds
        // only response headers, since content headers such as Content-Type live on
        // response.Content.Headers.
        targetProcessLog.DataResult = JsonConvert.SerializeObject(new
        {
            Content = await response.Content.ReadAsStringAsync(),
            StatusCode = ((int)response.StatusCode).ToString(),
            Headers = response.Headers.ToDictionary(k => k.Key, v => v.Value)
        });
        
        // Update marks the log record as modified, so SaveChangesAsync writes the new DataResult.
        BlockConfiguration.dbContext.Update(targetProcessLog);
        await BlockConfiguration.dbContext.SaveChangesAsync();
    }

    public override async Task<string> GetNextBlockId()
    {
        // rightOut is the only output port, so the first Out connection leads to the next block.
        // The result is null when nothing is connected.
        var nextConnection = Connections.FirstOrDefault(f => f.SourcePort.Type == PortType.Out);
        return nextConnection?.TargetBlockId;
    }
    
    public override string Validate()
    {
        Uri uriResult;
        // Only an absolute, parseable RequestUri is checked here; the method, content type and
        // parameters are not validated.
        if (!Uri.TryCreate(RequestUri, UriKind.Absolute, out uriResult))
            return "HttpRequestBlock_RequestUri_ErrorMessage";

        return null;
    }
    
    public override List<string> GetOutParametersByPort(Port outPort)
    {
        // These names are the keys of the anonymous object that Execute serializes into
        // DataResult.
        if (outPort.Type == PortType.Out) return new () { "Content", "StatusCode", "Headers" };

        return new();
    }
    
    protected override List<BlockParameter> GetBlockParametersToFill()
    {
        if (RequestParameters == null)
            return new List<BlockParameter>();

        // Only Block-sourced parameters need values from other blocks, so static ones are skipped.
        // A null list yields no parameters.
        return RequestParameters.Where(w => w.Source == HttpRequestParameterSource.Block)
            .Select(s => new BlockParameter
            {
                ParameterSource = ParameterSource.Block,
                ParameterSourceId = s.SourceBlockId,
                ParameterName = s.SourceBlockParameterName
            })
            .ToList();
    }
}
