using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// What the native host hands over: structures and strings on its heap below 2 GB.
static unsafe class Native
{
    internal static T* New<T>() where T : unmanaged => (T*)Module1.@new(sizeof(T));

    internal static sbyte* A(string s) => Module1.NewString(s);

    /// <summary>
    /// Structures store string pointers as int, so S takes the raw int.
    /// </summary>
    internal static string S(int psz) => new string((sbyte*)psz);
}
