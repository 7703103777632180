// Namespaces that files import and never use (LunchBox, TextMesh Pro, Spine, UnityEngine.Events): declared here, in the game's own
// compilation, since an empty namespace is not exported by a referenced assembly.
namespace LunchBox { }
namespace TMPro { }
namespace Spine.Unity { }
namespace UnityEngine.Events { }
