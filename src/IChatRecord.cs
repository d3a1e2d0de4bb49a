/// <summary>
/// An entry of the chat window's list.
/// </summary>
public interface IChatRecord
{
    bool IsShowed { get; set; }
}
