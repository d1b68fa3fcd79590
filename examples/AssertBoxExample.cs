// An example of AssertBox as a caller uses it: the same assertion fails twice on one line. With no
// message, the dialog shows that line's source text. Press Ignore Always the first time, and the
// second time the dialog no longer shows; press Debug, and Break is true for the caller.
using System;
using DwarfManager;

class AssertBoxExample
{
    static void Main()
    {
        AssertBox assertBox = new AssertBox();
        for (int dwarves = 9; dwarves <= 10; dwarves++)
        {
            if (dwarves > 8) assertBox.Fail("", null); // too many dwarves for the dining room
            Console.WriteLine("Break: " + assertBox.Break);
        }
    }
}
