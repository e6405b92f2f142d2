/// <summary>
/// Stand-in for the tool's hidden text table, whose decoder and data are not in this repository.
/// It decodes nothing: each text is shown as its id, so 24804 reads "str24804".
/// </summary>
internal static class ResourceLookup
{
    public static string LookupString(int id)
    {
        return "str" + id;
    }
}
