/// <summary>
/// Exposes a static SendReport(message, log) method whose body is empty, so calling it has no
/// effect.
/// </summary>
public class EmailSender
{
    public static void SendReport(string message, string log)
    {
  
    }
}
