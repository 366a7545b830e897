// The tests reach the members kept internal for them (EventBasedStatusMonitor's accessor constructor, TreeNode's nodes).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]
