namespace Code.Infrastructure.EventBus
{
    // A marker: the bus holds any subscriber and raises an event on those of the asked type.
    public interface IGlobalSubscriber
    {
    }
}
