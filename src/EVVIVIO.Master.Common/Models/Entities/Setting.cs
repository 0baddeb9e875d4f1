/*
 * Entity holding one setting value per SettingType; SecretKey is the enum member's name as
 * returned by ToString.
 */
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.Common.Models.Entities;

public class Setting : IEntity, ISecretEntity
{
    public long Id { get; set; }
    public SettingType SettingType { get; set; }
    public string? Value { get; set; }
    public string SecretKey => SettingType.ToString();
}
