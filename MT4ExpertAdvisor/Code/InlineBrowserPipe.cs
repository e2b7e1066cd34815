using System.Threading.Tasks;

namespace MT4ExpertAdvisor.Code
{
    /// <summary>
    /// Hands what the inline browser sends on to the terminal.
    /// </summary>
    public class InlineBrowserPipe : AbstractPipe
    {
        public InlineBrowserPipe(string name) : base(name)
        {
        }

        protected override Task HandleMessage(string message)
        {
            return App.CommunicationPipe.Send(message);
        }
    }
}
