// Stand-in for the NativeDialog plug-in (a one-button native alert): the dialog is recorded and
// stays open, in the same list as the VoxelBusters alerts (NativeDialogs, stubs/NativePlugins.cs),
// until the host taps its button.
public static class NativeDialog
{
    public static void ShowDialog(string title, string message, string button)
    {
        NativeDialogs.Open(title, message, new string[] { button }, null);
    }
}
