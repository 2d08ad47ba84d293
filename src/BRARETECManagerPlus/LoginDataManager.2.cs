namespace Garlatix.BRARETECManagerPlus
{
	/// <summary>
	/// Called with the login data once editing has finished.
	/// </summary>
	public delegate void EditCompleteEventHandler(LoginData loginData);
}
