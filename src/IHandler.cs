/*
 * Handler contract where callers check CanHandle before passing a task to Handle.
 */
namespace BusinessRules.Scanning
{
    public interface IHandler<in T>
    {
        bool CanHandle(T task);

        void Handle(T task);
    }
}
