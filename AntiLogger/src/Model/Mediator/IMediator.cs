using System;

namespace AntiLogger.Model.Mediator
{
    /// <summary>
    /// Passes messages between colleagues that don't know each other: a colleague registers a
    /// handler for a token, and every notification of that token reaches every handler.
    /// </summary>
    public interface IMediator
    {
        void Register(MediatorToken token, Action<object, object> callback);
        void Register<T1, T2>(MediatorToken token, Action<T1, T2> callback);
        void NotifyColleagues(MediatorToken token);
        void NotifyColleagues(MediatorToken token, object arg1);
        void NotifyColleagues(MediatorToken token, object arg1, object arg2);
    }
}
