// Stand-in for the Windows Script Host type library (only Windows has it): the members that SaveAsWindow calls.
namespace IWshRuntimeLibrary
{
    public interface WshShell
    {
        object CreateShortcut(string pathLink);
    }

    public interface IWshShortcut
    {
        string Arguments { set; }
        string IconLocation { set; }
        string TargetPath { set; }
        string WorkingDirectory { set; }
        void Save();
    }
}
