/// <summary>
/// Returns every string given to T unchanged, with no translation.
/// </summary>
public class Lang
{
    public static string T(string src)
    {
        return src;
    }
}
