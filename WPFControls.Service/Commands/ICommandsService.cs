/*
 * Contract for a registry that stores commands under a name and returns them by that name.
 */
namespace WPFControls.Service.Commands
{
    using System.Windows.Input;

    public interface ICommandsService
    {
        void Register(string name, ICommand command);

        ICommand GetCommand(string commandName);
    }
}
