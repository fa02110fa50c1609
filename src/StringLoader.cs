/*
 * Takes file-read requests from any thread and serves them on a worker thread looping in doWork,
 * handing each file's text to its callback. Paths and callbacks sit in two parallel stacks, pushed
 * and popped together under one lock, so the newest request is served first.
 */
using System.Threading;
using System.Collections.Generic;

public class StringLoader
{
    /// <summary>
    /// Paired by position with callbackStack; both change only together under syncRoot.
    /// </summary>
    private Stack<string> filePathStack;
    private Stack<StringCallback> callbackStack;

    private bool isTerminate;

    private StudioArchiveManager studioArchiveManager;

    private object syncRoot = new object();

    public StringLoader(string name = "")
    {
        this.filePathStack = new Stack<string>();
        this.callbackStack = new Stack<StringCallback>();

        studioArchiveManager = StudioArchiveManager.Instance;
    }

    public void terminate()
    {
        this.isTerminate = true;
    }

    public void readAllLines(string path, StringCallback callback)
    {
        lock (this.syncRoot)
        {
            this.filePathStack.Push(path);
            this.callbackStack.Push(callback);
        }
    }

    public void doWork()
    {
        string path = string.Empty;

        // Polls every 10 ms while idle, and returns once terminate() sets the flag.
        while (isTerminate == false)
        {
            if (this.filePathStack.Count == 0)
            {
                Thread.Sleep(10);
                continue;
            }

            StringCallback callback;

            lock (this.syncRoot)
            {
                path = this.filePathStack.Pop();
                callback = this.callbackStack.Pop();
            }

            try
            {
                callback(studioArchiveManager.ReadAllText(path));
            }
            catch
            {
                callback(null);
            }
        }
    }

    public delegate void StringCallback(string contents);
}
