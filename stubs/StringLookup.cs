// Stand-in for the outside string table that hides the program's registry names behind numbers.
// It decodes nothing: each number gives a name made from the number itself, one distinct and
// stable name for each.
public static class StringLookup
{
    public static string dc(int a_Number)
    {
        return "dc" + a_Number.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
