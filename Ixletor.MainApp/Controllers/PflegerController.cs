/*
 * Returns the tenant's employees to signed-in callers as a JSON list of (PflegerID, "Nachname
 * Vorname") pairs, sorted by last and then first name, using raw SQL on the unit of work's
 * connection.
 */
using Ixletor.Db.Services;
using Dapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Ixletor.MainApp.Controllers;

/// <summary>
/// The employees (Mitarbeiter) of the tenant for the list of the shell.
/// </summary>
[ApiController]
[Authorize]
[Route("api/Pfleger")]
public class PflegerController : Controller
{
	DataContext _dataContext;

	public PflegerController(DataContext dataContext)
	{
		_dataContext = dataContext;
	}

	[HttpGet("Name")]
	public async Task<IActionResult> GetName()
	{
		using UnitOfWork uow = await _dataContext.GetUow();
		string strSQL = "SELECT PflegerID, Nachname, Vorname FROM tblPfleger ORDER BY Nachname, Vorname";
		// GetTdLock2 opens the context's connection and runs the query under the unit of work's
		// semaphore. Because the connection string comes from the caller's subject claim, the rows
		// come from that caller's tenant database.
		List<Tuple<int, string>> list = await uow.GetTdLock2(async (System.Data.Common.DbConnection c) =>
		{
			IEnumerable<dynamic> rows = await SqlMapper.QueryAsync(c, strSQL);
			return rows.Select(x => new Tuple<int, string>((int)x.PflegerID, x.Nachname + " " + x.Vorname)).ToList();
		});
		return Json(list);
	}
}
