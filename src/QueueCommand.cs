/// <summary>
/// Commands for the server's remote player: start resumes the queued song, stop halts it.
/// </summary>
public enum QueueCommand
{
    start,
    stop
}
