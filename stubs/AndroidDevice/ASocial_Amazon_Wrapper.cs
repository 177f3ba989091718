// A plain stand-in for a sign-in service: the Amazon GameCircle variant of the social wrapper, compiled into the game's
// assembly. ASocial_Wrapper.Init picks it only for an Amazon build; it
// keeps the base wrapper's answers.
public class ASocial_Amazon_Wrapper : ASocial_Wrapper
{
}
