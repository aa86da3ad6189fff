namespace XenAPI
{
    public class Session { }
}
