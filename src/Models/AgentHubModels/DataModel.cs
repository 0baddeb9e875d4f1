using EVVIVIO.Master.Common.Models.Enums;

namespace Master.Models.AgentHubModels;

/// <summary>
/// Модель, которую можно отправить из оркестратора на агент
/// в ответ на GetData
/// </summary>
public class DataModel
{
    /// <summary>
    /// Id
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Ключ, по которому агент должен найти / поставить значение
    /// параметра Value
    /// </summary>
    public string Key { get; set; }

    /// <summary>
    /// Значение параметра
    /// </summary>
    public string Value { get; set; }

    /// <summary>
    /// Описание того, для чего параметр или какое его значение
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// Тип, к которому приводится Value
    /// </summary>
    public DataType Type { get; set; }
}
