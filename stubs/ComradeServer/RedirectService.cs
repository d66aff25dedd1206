// Stand-in for the page that signs a player in to the network's web sites, not the real one: it sends
// the browser on to the page asked for.
namespace ComradeServer
{
    public static class RedirectService
    {
        /// <summary>redirect?ticket=T&amp;url=U answers a redirection to U.</summary>
        public static void Register(StandInServer server)
        {
            server.Map("redirect", ctx =>
            {
                ctx.Response.Redirect(ctx.Request.QueryString["url"]);
                ctx.Response.Close();
            });
        }
    }
}
