/*
 * Fills the first dwSize slots of an array with newly constructed T instances.
 */
namespace TDBLoader
{
    public static class ClassArraySet<T> where T : new()
    {
        public static void Set(T[] pkTemp, uint dwSize)
        {
            for (int i = 0; i < dwSize; ++i)
                pkTemp[i] = new T();
        }
    }
}
