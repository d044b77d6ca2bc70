// Stand-in for DevComponents DotNetBar, a commercial Windows Forms control library that no
// package registry serves. DataProtocol.cs names its two namespaces in its usings but uses no
// type of them, so they are declared here with nothing in them.
namespace DevComponents.DotNetBar
{
}

namespace DevComponents.DotNetBar.Controls
{
}
