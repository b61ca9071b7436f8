// Stand-in for the Windows shell's property store of WindowsAPICodePack, which NuGet does not
// serve here. Only the title of a font file is read: SixLabors.Fonts reads the font's full name
// from the file itself, as the shell shows it.
using SixLabors.Fonts;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public class ShellFile
    {
        private readonly string _path;

        private ShellFile(string path)
        {
            _path = path;
        }

        public ShellProperties Properties => new ShellProperties(_path);

        public static ShellFile FromFilePath(string path) => new ShellFile(path);
    }

    public class ShellProperties
    {
        private readonly string _path;

        internal ShellProperties(string path)
        {
            _path = path;
        }

        public PropertySystem System => new PropertySystem(_path);
    }

    public class PropertySystem
    {
        private readonly string _path;

        internal PropertySystem(string path)
        {
            _path = path;
        }

        public ShellProperty<string> Title => new ShellProperty<string>(FontDescription.LoadDescription(_path).FontNameInvariantCulture);
    }

    public class ShellProperty<T>
    {
        internal ShellProperty(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }
}
