// Stand-in for Prism's IRegionManager (Prism.Wpf), which NuGet does not serve here. DialogService
// only takes one in its constructor, so it has no members.
namespace Prism.Regions
{
    public interface IRegionManager
    {
    }
}
