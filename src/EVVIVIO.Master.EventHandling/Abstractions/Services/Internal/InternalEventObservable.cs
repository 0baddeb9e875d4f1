using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace EVVIVIO.Master.EventHandling.Abstractions.Services.Internal;

/// <summary>
/// In-process publish and subscribe for one message type; one instance per process and type, so
/// publishers and subscribers meet.
/// </summary>
public sealed class InternalEventObservable<T> : IObservable<T>, IDisposable
{
    private readonly Subject<T> _subject = new();
    private readonly IObservable<T> _messages;

    public InternalEventObservable() => _messages = Observable.Synchronize(_subject);

    public Task PublishAsync(T message)
    {
        _subject.OnNext(message);
        return Task.CompletedTask;
    }

    public IDisposable Subscribe(IObserver<T> observer) => _messages.Subscribe(observer);

    public void Dispose() => _subject.Dispose();
}
