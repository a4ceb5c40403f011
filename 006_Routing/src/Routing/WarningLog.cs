using System.Collections.Generic;
namespace Routing{internal class WarningLog{private List<string>_warnings;public WarningLog(){Warnings=new List<string>();}public List<string>Warnings{get{return _warnings;}private set{_warnings=value;}}public void AddWarning(string warning){Warnings.Add(warning);}}}
