// Stand-in for the program's hidden string table, which this build does not have.
// It decodes nothing: it hands back the token unchanged, as text.
internal static class StringLookup
{
    internal static string cz(int token)
    {
        return token.ToString();
    }
}
