/*
 * Document store with Load and Save that report success, and a GetDocument typed by the caller.
 */
namespace eFacturaManager.Abstract.Services
{
    public interface IPersistedDocumentService<TDocument>
    {
        Task<bool> Load();
        Task<bool> Save();
        T GetDocument<T>();
    }
}
