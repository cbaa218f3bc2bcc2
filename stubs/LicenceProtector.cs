// Stand-in for the licence component (LicenceProtector) that checks the add-in's licence file and
// key. It cannot be had on this machine, and this stand-in always refuses: PrepareAndCheck never
// answers 0, whatever it is given.
namespace LicenceProtector
{
    public class LicProtectorEasyGo241Class
    {
        public int SecurityLevel;
        public bool CheckSysdateChanged;

        public void SetLanguage(int Language)
        {
        }

        public void SetRegisterSettings(string Picture, bool a, bool b, string Company, string Product,
            bool c, bool d, string e, bool f, string g, bool h, string i, string j, int k,
            string l, string m, string n, string o)
        {
        }

        public int PrepareAndCheck(string LicenceFile, string Key, string ModuleId, string Extra,
            bool a, bool b, ref string ErrorMessage)
        {
            ErrorMessage = "No licence can be checked on this machine.";
            return 1;
        }
    }
}
