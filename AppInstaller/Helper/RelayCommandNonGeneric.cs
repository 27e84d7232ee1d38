using System;

namespace AppInstaller.Helper
{
    /// <summary>
    /// RelayCommand&lt;T&gt; over a parameterless delegate; the command parameter is ignored.
    /// </summary>
    public class RelayCommand : RelayCommand<object>
    {
        public RelayCommand(Action executeMethod) : base(parameter => executeMethod())
        {
        }
    }
}
