/*
 * Profile data for the local user and for other visitors, serialized whole to JSON to send to
 * them. Initialize derives CommunicationId from a unique user key through
 * StringCompressor.ComputeMD5. The integer role is cast to ExhibitionAccessRole, and Admin,
 * Speaker and GrandMaster count as speaker roles.
 */
using Newtonsoft.Json;
using UnityEngine;

public class UserProfile
{
	public string first_name;
	public string surname;
	public string last_name;
	public string phone;
	public string organization;
	public string job_post;
	public string country;
	public string city;
	public string photo_url;
	public string about;
	public string avatar_data;
	public string email;
	public string web;
	public string discord;
	public string twitter;
	public string facebook;
	public string instagram;
	public string youtube;
	public string linkedin;

	public int currentExhibitionAccessRole;
	public bool isVR;

	public string CommunicationId;


	public ExhibitionAccessRole AccessRole => (ExhibitionAccessRole)currentExhibitionAccessRole;
	public bool HasSpeakerRole => AccessRole == ExhibitionAccessRole.Admin || AccessRole == ExhibitionAccessRole.Speaker || AccessRole == ExhibitionAccessRole.GrandMaster;

	/// <summary>
	/// Concatenating a null last name gives an empty string, so the result ends with a space.
	/// </summary>
	public string DisplayName => first_name + " " + last_name;

	public void Initialize(string localUserUniqKey)
	{
		CommunicationId = StringCompressor.ComputeMD5(localUserUniqKey);
	}

	public string SerializeForOtherVisitors()
	{
		return JsonConvert.SerializeObject(this);
	}

	public void AfterDeserializeFromRemoteVisitor()
	{
		
	}
}
