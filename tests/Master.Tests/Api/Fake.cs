using System.Reflection;

namespace Master.Tests.Api;

/// <summary>
/// A service fake answering the named methods; any other call fails the test.
/// </summary>
public class Fake<T> : DispatchProxy where T : class
{
    private Dictionary<string, Func<object[], object>> _answers;

    public static T With(Dictionary<string, Func<object[], object>> answers)
    {
        var proxy = Create<T, Fake<T>>();
        ((Fake<T>)(object)proxy)._answers = answers;
        return proxy;
    }

    protected override object Invoke(MethodInfo method, object[] args) => _answers[method.Name](args);
}
