namespace ValtaLor.T4RDock.Repositories
{
    /// <summary>
    /// Keeps one object between sessions
    /// </summary>
    public interface IRepository<T>
    {
        T Load();

        void Save(T item);
    }
}
