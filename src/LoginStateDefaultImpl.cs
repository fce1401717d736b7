/// <summary>The Login state that Match3Application creates for StateEnum.Login.</summary>
public class LoginStateDefaultImpl : LoginState
{
}
