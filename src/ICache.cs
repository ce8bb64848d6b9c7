/// <summary>
/// Stores and returns objects by type or string key, and clears entries.
/// </summary>
public interface ICache
{
    T Get<T>();
    void Set<T>(T obj);

    T Get<T>(string key);
    void Set<T>(string key, T obj);

    void Clear();
    void ClearAll(string keyFilter = "");
}
