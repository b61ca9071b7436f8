/*
 * Bindable progress record for one named install process: status text, result text, and finished
 * and error flags.
 */
using System.ComponentModel;

namespace Pritatec.Setup.Core.Domain.Interfaces
{
    public interface IInstallProcess : INotifyPropertyChanged
    {
        bool Finished { get; set; }
        bool HasError { get; set; }
        string Name { get; }
        string ResultDescription { get; set; }
        string StatusDescription { get; set; }
    }
}
