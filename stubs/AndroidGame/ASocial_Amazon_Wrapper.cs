// Stand-in for the game's Amazon GameCircle variant of the social wrapper. ASocial_Wrapper.Init
// picks it only for an Amazon build, which this machine is not; it keeps the base wrapper's
// answers (not signed in). Compiled into the game's assembly because it derives from the game's
// ASocial_Wrapper.
public class ASocial_Amazon_Wrapper : ASocial_Wrapper
{
}
