// Stand-in for the front-end pages that the main app shows in its frame (other programs, not in this repository).
// Serves the navigation items (wwwroot/navigation-items.json, for the main app's .well-known/frontend-endpoints)
// and, for every route under /v/, a page that shows its own URL and posts the shell's message types to it.
var builder = WebApplication.CreateBuilder(args);
builder.Services.AddCors();
var app = builder.Build();
app.UseCors(p => p.AllowAnyOrigin().AllowAnyHeader());
app.UseStaticFiles();
app.MapFallbackToFile("/v/{**path}", "page.html");
app.Run();
