/*
 * Serves the client API for the selection list: filtered id lookup, display names, current room
 * per client, filter options, creation and deletion. Each read opens a unit of work and runs its
 * query inside GetTdLock. Creation and deletion are delegated to SeniorService.
 */
using Ixletor.Db.Models;
using Ixletor.Db.Services;
using Ixletor.MainApp.Services;
using Ixletor.Shared.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Ixletor.MainApp.Controllers;

[ApiController]
[Authorize]
[Route("api/Klient")]
public class KlientController : Controller
{
	DataContext _dataContext;
	SeniorService _seniorService;

	public KlientController(DataContext dataContext, SeniorService seniorService)
	{
		_dataContext = dataContext;
		_seniorService = seniorService;
	}

	[HttpPost("Ids")]
	public async Task<IActionResult> GetIds(SeniorFilters filters)
	{
		using UnitOfWork uow = await _dataContext.GetUow();
		// Active filters are combined with AND by chaining Where calls on the same query.
		IQueryable<TblSenior> query = uow.Context.TblSeniors;
		DateTime today = DateTime.Today;

		if (filters.Nachname.Active)
		{
			// The filter value is used as a LIKE pattern, so % and _ in it act as wildcards.
			// Without them it matches the whole name, subject to the database's collation.
			query = query.Where(x => EF.Functions.Like(x.Nachname, filters.Nachname.Value));
		}

		if (filters.Vorname.Active)
		{
			query = query.Where(x => EF.Functions.Like(x.Vorname, filters.Vorname.Value));
		}

		if (filters.Station.Active)
		{
			// A client matches when any booking on the chosen station is current: it started on or
			// before today and is open-ended or ends today or later, so a booking ending today
			// still counts.
			query = query.Where(x => x.TblSeniorBelegungs.Any(y => y.Station == filters.Station.SelectedItem
				&& y.VonDatum <= today && (y.BisDatum == null || y.BisDatum >= today)));
		}

		List<int> ids = await uow.GetTdLock(() => query.Select(x => x.SeniorId).ToListAsync());
		return Json(ids);
	}

	[HttpPost("Name")]
	public async Task<IActionResult> GetName(int[] ids)
	{
		using UnitOfWork uow = await _dataContext.GetUow();
		List<TblSenior> seniors = await uow.GetTdLock(() => uow.Context.TblSeniors.Where(x => ids.Contains(x.SeniorId))
													   .OrderBy(x => x.Nachname)
													   .ThenBy(x => x.Vorname)
													   .ToListAsync());
		// Names are built as surname, a space, then first name. Ids with no matching row are
		// absent from the result.
		return Json(seniors.ToDictionary(x => x.SeniorId, x => x.Nachname + " " + x.Vorname));
	}

	/// <summary>
	/// The room of each client's current booking.
	/// </summary>
	[HttpPost("Spalte2")]
	public async Task<IActionResult> GetSpalte2(int[] ids)
	{
		using UnitOfWork uow = await _dataContext.GetUow();
		DateTime today = DateTime.Today;
		List<TblSeniorBelegung> bookings = await uow.GetTdLock(() => uow.Context.TblSeniorBelegungs
			.Where(x => ids.Contains(x.SeniorId) && x.VonDatum <= today && (x.BisDatum == null || x.BisDatum >= today))
			.ToListAsync());
		// Produces one tuple per current booking row, using the same today window as the station
		// filter.
		return Json(bookings.Select(x => new Tuple<int, string>(x.SeniorId, x.Zimmer)).ToList());
	}

	[HttpGet("Filters")]
	public async Task<IActionResult> GetFilters()
	{
		using UnitOfWork uow = await _dataContext.GetUow();
		SeniorFilters filters = new SeniorFilters();
		filters.Station.Options = (await uow.GetTdLock(() => uow.Context.TblStations
															  .Select(x => x.Station)
															  .ToListAsync())).ToArray();
		return Json(filters);
	}

	[HttpGet("Create")]
	public async Task<IActionResult> GetCreate()
	{
		int id = await _seniorService.createNewKlient();
		return Ok(id);
	}

	[HttpPost("Delete")]
	public async Task<IActionResult> Delete([FromBody] int id)
	{
		DeleteSeniorResponse result = await _seniorService.Delete(id);
		return Json(result);
	}
}
