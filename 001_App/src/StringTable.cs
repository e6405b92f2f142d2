/// <summary>
/// Stand-in for the program's hidden text table, whose decoder and data are not in this
/// repository. It decodes nothing: each text is shown as its id, so 20035 reads "str20035". Get
/// and cak are the two names the code uses for it.
/// </summary>
internal static class StringTable
{
    public static string Get(int id)
    {
        return "str" + id;
    }

    public static string cak(int id)
    {
        return Get(id);
    }
}
