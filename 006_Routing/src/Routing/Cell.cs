using System;
namespace Routing{internal class Cell{public string Code,Title,Kind,Unit,Link,Value,Currency,Account,Department,AlternateKey,Note;public bool IsLocked;public bool IsDefaultKind{get{return Kind.Trim().Equals(ResourceStrings.GetString(70079),StringComparison.InvariantCultureIgnoreCase);}}}}
