/*
 * Holds the encryption choice for a save set in bindable form: either automatic mode or a pass
 * phrase typed twice. Changing the mode or either phrase raises notifications for the derived
 * ModeAuto and validity flags, so bound controls re-evaluate them. In automatic mode both validity
 * checks pass whatever the phrases hold.
 */
using GarraLia.RemotingSharedLib.Business.UserContent;
using GarraLia.ViewModel.Common;

namespace ElreLin.ViewModel.Models
{
    public class EncryptionModeViewModel : ViewModelBase
    {
        /// <summary>
        /// Starts as Auto, so constructing with Auto raises no notification because the Mode setter
        /// only acts on a change.
        /// </summary>
        private EncryptionMode _mode = EncryptionMode.Auto;
        private string _passPhrase = "";
        private string _checkPassPhrase = "";

        public EncryptionModeViewModel(EncryptionMode mode)
        {
            Mode = mode;
        }

        public virtual EncryptionMode Mode
        {
            get { return _mode; }
            set
            {
                if (_mode != value)
                {
                    _mode = value;
                    OnPropertyChanged(nameof(Mode));
                    // ModeAuto is computed from Mode, so it has to be announced again whenever
                    // Mode changes.
                    OnPropertyChanged(nameof(ModeAuto));
                }
            }
        }

        public virtual string PassPhrase
        {
            get { return _passPhrase; }
            set
            {
                _passPhrase = value;
                OnPropertyChanged(nameof(PassPhrase));
                // Both flags read the phrase, and the match check compares it with the
                // confirmation, so an edit to either phrase can flip either flag.
                OnPropertyChanged(nameof(IsValidPassPhrase));
                OnPropertyChanged(nameof(IsValidCheckPassPhrase));
            }
        }

        public virtual string CheckPassPhrase
        {
            get { return _checkPassPhrase; }
            set
            {
                _checkPassPhrase = value;
                OnPropertyChanged(nameof(CheckPassPhrase));
                OnPropertyChanged(nameof(IsValidPassPhrase));
                OnPropertyChanged(nameof(IsValidCheckPassPhrase));
            }
        }

        public virtual bool ModeAuto
        {
            get { return Mode == EncryptionMode.Auto; }
            set
            {
                // Switching to automatic mode clears both phrases, so a later switch back to pass
                // phrase mode starts empty and invalid.
                if (value)
                {
                    Mode = EncryptionMode.Auto;
                    PassPhrase = "";
                    CheckPassPhrase = "";
                }
                else
                {
                    Mode = EncryptionMode.PassPhrase;
                }
                OnPropertyChanged(nameof(ModeAuto));
                OnPropertyChanged(nameof(IsValidPassPhrase));
                OnPropertyChanged(nameof(IsValidCheckPassPhrase));
            }
        }

        public virtual bool IsValidPassPhrase
        {
            get
            {
                if (ModeAuto)
                {
                    return true;
                }

                // At least eight characters: a seven-character phrase is invalid, an
                // eight-character one is valid.
                return (PassPhrase.Length >= 8);
            }
        }

        public virtual bool IsValidCheckPassPhrase
        {
            get
            {
                if (ModeAuto)
                {
                    return true;
                }

                // Exact, case-sensitive string equality; two empty strings match, so this check
                // alone does not demand a phrase.
                return (PassPhrase == CheckPassPhrase);

            }
        }

    }
}
