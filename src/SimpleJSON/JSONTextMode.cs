namespace SimpleJSON
{
    //-----------------------------
    // Text layout used by WriteToStringBuilder

    public enum JSONTextMode
    {
        Compact,    // everything on one line, no spaces
        Indent      // one entry a line, nested entries indented
    }
}
