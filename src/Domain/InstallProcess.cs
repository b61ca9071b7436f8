/*
 * Represents one named step of an installation, with a status text, a result text and flags for
 * finished and error, all bindable through PropertyChanged. The name is fixed at construction. The
 * other properties are writable, and each setter raises its event on every assignment, even when
 * the value is unchanged.
 */
namespace Pritatec.Setup.Core.Domain
{
    using Pritatec.Setup.Core.Domain.Interfaces;
    using System.ComponentModel;

    public class InstallProcess : IInstallProcess, INotifyPropertyChanged
    {
        private bool _finished;
        private bool _hasError;
        private string _name;
        private string _resultDescription;
        private string _statusDescription;

        public event PropertyChangedEventHandler PropertyChanged;

        public InstallProcess(string name)
        {
            _name = name;
            _finished = _hasError = false;
            // Both descriptions start as null, not empty, until a step reports progress or a
            // result.
            _resultDescription = _statusDescription = null;
        }

        public bool Finished
        {
            get
            {
                return _finished;
            }
            set
            {
                _finished = value;
                OnPropertyChanged("Finished");
            }
        }

        public bool HasError
        {
            get
            {
                return _hasError;
            }
            set
            {
                _hasError = value;
                OnPropertyChanged("HasError");
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public string ResultDescription
        {
            get
            {
                return _resultDescription;
            }
            set
            {
                _resultDescription = value;
                OnPropertyChanged("ResultDescription");
            }
        }

        public string StatusDescription
        {
            get
            {
                return _statusDescription;
            }
            set
            {
                _statusDescription = value;
                OnPropertyChanged("StatusDescription");
            }
        }

        /// <summary>
        /// The names passed in are literals, so renaming a property requires changing its string
        /// here by hand.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
