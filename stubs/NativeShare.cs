// Stand-in for the NativeShare asset: Share() prints the text that the device's share sheet would get.
using System;

public class NativeShare
{
    string text = "";

    public NativeShare SetText(string text)
    {
        this.text = text;
        return this;
    }

    public void Share() { Console.WriteLine("Share: " + text); }
}
