using System;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;

namespace MT4ExpertAdvisor.Code
{
    /// <summary>
    /// Serves the named pipe it is given in the background, one message per line, and sends to the
    /// pipe of the same name with "_Outbound" appended, where the other side listens.
    /// </summary>
    public abstract class AbstractPipe
    {
        private readonly string _name;

        protected AbstractPipe(string name)
        {
            _name = name;
            Task.Run(Serve);
        }

        protected abstract Task HandleMessage(string message);

        public Task Send(string message)
        {
            return Send(message, _name + "_Outbound");
        }

        /// <summary>
        /// Gives up, and logs it, when nobody listens within 10 s, as long as
        /// SymbolsManager.SaveSymbols waits for the terminal's symbols.
        /// </summary>
        public async Task Send(string message, string pipeName)
        {
            try
            {
                using var pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.Out, PipeOptions.Asynchronous);
                await pipe.ConnectAsync(10000);
                using var writer = new StreamWriter(pipe);
                await writer.WriteLineAsync(message);
            }
            catch (Exception e)
            {
                Logger.Log($"{pipeName}: {e.Message}");
            }
        }

        /// <summary>
        /// A failing message is logged and the loop goes on; so does a broken connection.
        /// </summary>
        private async Task Serve()
        {
            while (true)
            {
                try
                {
                    using var pipe = new NamedPipeServerStream(_name, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                    await pipe.WaitForConnectionAsync();
                    using var reader = new StreamReader(pipe);
                    string message;
                    while ((message = await reader.ReadLineAsync()) != null)
                    {
                        try
                        {
                            await HandleMessage(message);
                        }
                        catch (Exception e)
                        {
                            Logger.Log(e.Message + "\r\n" + e.StackTrace);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Log($"{_name}: {e.Message}");
                }
            }
        }
    }
}
