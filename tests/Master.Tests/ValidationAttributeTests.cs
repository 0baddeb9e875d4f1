/*
 * Checks that the dictionary validation attribute accepts a null value and a dictionary with no
 * null values, and rejects a dictionary holding a null entry.
 */
using System.Collections;
using Master.Attributes;

namespace Master.Tests;

public class ValidationAttributeTests
{
    [Fact]
    public void ValueDictionaryRequiredRejectsOnlyNullEntries()
    {
        var attribute = new ValueDictionaryRequiredAttribute();

        Assert.True(attribute.IsValid(null));
        Assert.True(attribute.IsValid(new Hashtable { ["a"] = "1" }));
        Assert.False(attribute.IsValid(new Dictionary<string, string> { ["a"] = "1", ["b"] = null }));
    }
}
