// Stand-in for the program's hidden constant table, which this build does not have.
// It decodes nothing: it hands back the token unchanged, as a number.
internal static class ConstantLookup
{
    internal static int dc(int token)
    {
        return token;
    }
}
