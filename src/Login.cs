// The chat account, empty until secret.txt fills it.
public static class Login
{
    public static string Username = "";

    public static string Token = "";
}
