// Stand-in for the RSecurityBackend library's signed-in user model, which no registry here
// serves: what the service's sign-in returns (the user, the token and the session id).
namespace RSecurityBackend.Models.Auth.ViewModels;

public class LoggedOnUserModel
{
    public PublicAppUser User { get; set; } = new();
    public string Token { get; set; } = "";
    public Guid SessionId { get; set; }
}

public class PublicAppUser
{
    public Guid? Id { get; set; }
}
