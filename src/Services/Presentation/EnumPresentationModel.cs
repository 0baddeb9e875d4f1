/*
 * Data shapes that describe an enum for display: its name plus its values, each with a number, a
 * name and locale text.
 */
namespace Master.Services.Presentation;

public sealed class EnumPresentationModel
{
    public string Name { get; set; }

    public EnumPresentationValueModel[] Values { get; set; } = [];
}

public sealed class EnumPresentationValueModel
{
    public int Value { get; set; }

    public string Name { get; set; }

    public string Locale { get; set; }
}
