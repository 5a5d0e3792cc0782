/// <summary>
/// Typed wrappers for cloud API replies: each reply has a success flag, a payload and a message,
/// and each subclass only fixes the payload type, such as a string map, a profile or exhibition
/// data.
/// </summary>
public abstract class LanrolinCloudApiResponse<T> 
{
    public bool status;
	public T data;
    public string message;
}

public class ExhibitionInviteData
{
    public int id;
    public string invite_code;
}

public class AuthorizationResponce : LanrolinCloudApiResponse<System.Collections.Generic.Dictionary<string, string>> {}

public class ProfileResponce : LanrolinCloudApiResponse<UserProfile> { }

public class DemoUserExhibitionsResponce : LanrolinCloudApiResponse<System.Collections.Generic.List<ExhibitionData>> {}

public class ExhibitionInfoResponce : LanrolinCloudApiResponse<ExhibitionData> { }

public class RegistrationResponce : LanrolinCloudApiResponse<object> { }

public class InviteByHashResponce : LanrolinCloudApiResponse<ExhibitionInviteData> { }
