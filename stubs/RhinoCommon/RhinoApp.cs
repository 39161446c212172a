// Stand-in for Rhino's SDK (RhinoCommon): the command line, the language setting and the dialogs,
// all on the console. A dialog prints its question and reads the answer as the next input line.
using System;
using System.Globalization;
using Rhino.Input;
using Rhino.Input.Custom;

namespace Rhino
{
    public static class RhinoApp
    {
        public static void WriteLine(string message)
        {
            Console.WriteLine(message);
        }
    }
}

namespace Rhino.ApplicationSettings
{
    public static class AppearanceSettings
    {
        /// <summary>Rhino's language: here the machine's UI culture, English (1033) for the invariant one.</summary>
        public static int LanguageIdentifier { get; set; } =
            CultureInfo.CurrentUICulture.LCID == CultureInfo.InvariantCulture.LCID ? 1033 : CultureInfo.CurrentUICulture.LCID;
    }
}

namespace Rhino.Input
{
    public enum GetResult
    {
        Cancel,
        String
    }
}

namespace Rhino.Input.Custom
{
    public class GetString
    {
        private string m_prompt = string.Empty;
        private string m_result = string.Empty;

        public void SetCommandPrompt(string prompt)
        {
            m_prompt = prompt;
        }

        /// <summary>Reads one line; the end of input is a cancel.</summary>
        public GetResult Get()
        {
            Console.Write(m_prompt + ": ");
            string line = Console.ReadLine();
            if (line == null)
            {
                Console.WriteLine();
                return GetResult.Cancel;
            }
            m_result = line.Trim();
            return GetResult.String;
        }

        public string StringResult()
        {
            return m_result;
        }
    }
}

namespace Rhino.UI
{
    public enum ShowMessageButton
    {
        OKCancel = 1
    }

    public enum ShowMessageIcon
    {
        Exclamation = 48
    }

    public enum ShowMessageResult
    {
        OK = 1,
        Cancel = 2
    }

    public static class Dialogs
    {
        public static ShowMessageResult ShowMessage(string message, string title, ShowMessageButton buttons, ShowMessageIcon icon)
        {
            Console.WriteLine(title + ": " + message);
            var get = new GetString();
            get.SetCommandPrompt(buttons.ToString());
            if (get.Get() == GetResult.Cancel || string.Equals(get.StringResult(), "Cancel", StringComparison.OrdinalIgnoreCase))
            {
                return ShowMessageResult.Cancel;
            }
            return ShowMessageResult.OK;
        }
    }

    public class SaveFileDialog
    {
        public string Filter { get; set; }
        public string FileName { get; set; }

        /// <summary>Reads the file's path; an empty line is a cancel.</summary>
        public bool ShowSaveDialog()
        {
            var get = new GetString();
            get.SetCommandPrompt("Save as " + Filter);
            if (get.Get() == GetResult.Cancel || get.StringResult() == string.Empty)
            {
                return false;
            }
            FileName = get.StringResult();
            return true;
        }
    }

    public static class Localization
    {
        public static string UnitSystemName(UnitSystem units, bool capitalize, bool singular, bool abbreviate)
        {
            return units.ToString().ToLowerInvariant();
        }
    }
}
