// Stand-in for the device integrity check (Integrity): this desktop is not jailbroken or rooted.
public static class Integrity
{
    public static bool IsJailbroken()
    {
        return false;
    }
}
