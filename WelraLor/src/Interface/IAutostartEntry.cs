namespace WelraLor.Interface
{
    /// <summary>One way of starting the program with Windows.</summary>
    public interface IAutostartEntry
    {
        bool IsAutostartEnabled { get; }

        void CreateEntry();

        void DeleteEntry();
    }
}
