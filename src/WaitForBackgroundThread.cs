using System.Runtime.CompilerServices;
using System.Threading.Tasks;

public class WaitForBackgroundThread
{
    public ConfiguredTaskAwaitable.ConfiguredTaskAwaiter GetAwaiter()
    {        
        var task = new Task(() => { return; });
        task.Start();

        return task.ConfigureAwait(false).GetAwaiter();
    }
}
