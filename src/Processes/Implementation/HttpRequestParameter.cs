namespace Master.Processes.Implementation;

public class HttpRequestParameter
{
    /// <summary>
    /// Имя параметра
    /// </summary>
    public string Name { get; set; }
    
    /// <summary>
    /// Источник значения параметра
    /// </summary>
    public HttpRequestParameterSource Source { get; set; }
    
    /// <summary>
    /// Статическое значение параметра
    /// </summary>
    public string Value { get; set; }
    
    /// <summary>
    /// Used only when Source is Block: the Id of the block whose output supplies the value.
    /// </summary>
    public string SourceBlockId { get; set; }
    
    /// <summary>
    /// Name of that block's output, as listed by its GetOutParametersByPort.
    /// </summary>
    public string SourceBlockParameterName { get; set; }
}
