/*
 * Serves the address-book endpoints over the Bezugspersonen table. GetFilters builds an
 * AddressFilters object whose option lists come from groups, stations, seniors and relation names.
 * The client sends that object back to GetIds, which narrows a query and returns the matching
 * BpersonId values, and GetName turns those ids into sorted display names. Every read runs through
 * the unit of work's GetTdLock or GetTdLock2 wrapper. Creation and deletion are handed to
 * BPersonService.
 */
using Ixletor.Db.Models;
using Ixletor.Db.Services;
using Ixletor.MainApp.Services;
using Ixletor.Shared.Models;
using Dapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Ixletor.MainApp.Controllers;

[ApiController]
[Authorize]
[Route("api/Address")]
public class AdressController : Controller
{
	DataContext _dataContext;
	BPersonService _bPersonService;

	public AdressController(DataContext dataContext, ISettingService settingService, BPersonService bPersonService)
	{
		_dataContext = dataContext;
		_bPersonService = bPersonService;
	}

	[HttpPost("Ids")]
	public async Task<IActionResult> GetIds(AddressFilters filters)
	{
		using UnitOfWork uow = await _dataContext.GetUow();
		// Each active filter below adds another Where to this query, so filters combine with AND;
		// with no filter active, every person's id is returned.
		IQueryable<TblBezugspersonen> query = uow.Context.TblBezugspersonens;

		if (filters.Gruppe.Active)
		{
			query = query
				.Include(x => x.TblBezugspersonGruppes)
				.ThenInclude(x => x.GruppeBperson)
				.Where(x => x.TblBezugspersonGruppes.Any(y => EF.Functions.Like(y.GruppeBperson.Bezeichnung, filters.Gruppe.SelectedItem)));
		}

		if (filters.Anrede.Active)
		{
			query = query.Where(x => EF.Functions.Like(x.Anrede, filters.Anrede.Value));
		}

		if (filters.Nachname.Active)
		{
			query = query.Where(x => EF.Functions.Like(x.Nachname, filters.Nachname.Value));
		}

		if (filters.Vorname.Active)
		{
			query = query.Where(x => EF.Functions.Like(x.Vorname, filters.Vorname.Value));
		}

		if (filters.Ort.Active)
		{
			query = query.Where(x => EF.Functions.Like(x.Ort, filters.Ort.Value));
		}

		// This keeps only persons linked to no senior, so combining it with the Beziehung or
		// senior filter below matches nothing, since both of those need at least one link.
		if (filters.OhBezug == true)
		{
			query = query
				.Include(x => x.TblSeniorBezugspersonens)
				.Where(x => x.TblSeniorBezugspersonens.Count == 0);
		}

		if (filters.Beziehung.Active)
		{
			query = query
						.Include(x => x.TblSeniorBezugspersonens)
						.Where(x => x.TblSeniorBezugspersonens.Any(y => EF.Functions.Like(y.Beziehung, filters.Beziehung.SelectedItem)));
		}

		// The senior-id filter applies only when neither the in-house nor the station option is
		// set; a BezugValue that is not an integer, such as "abc", leaves the query without a
		// senior filter.
		if (filters.FilterBezugActive == true && !filters.FilterBezugImHaus && !filters.FilterBezugStation)
		{
			if (int.TryParse(filters.BezugValue, out int seniorId))
			{
				query = query
							.Include(x => x.TblSeniorBezugspersonens)
							.Where(x => x.TblSeniorBezugspersonens.Any(y => y.SeniorId == seniorId));
			}
		}

		List<int>? ids = await uow.GetTdLock(() => query.Select(x => x.BpersonId).ToListAsync());
		// A null result from the locked call is answered as an empty array rather than null.
		if (ids == null)
		{
			return Json(Array.Empty<int>());
		}
		return Json(ids);
	}

	[HttpPost("Name")]
	public async Task<IActionResult> GetName(int[] ids)
	{
		using UnitOfWork uow = await _dataContext.GetUow();
		// Ids missing from the table are simply absent from the result, and a duplicated id still
		// yields its person once.
		IQueryable<TblBezugspersonen> query = uow.Context.TblBezugspersonens.Where(x => ids.Contains(x.BpersonId))
													   .OrderBy(x => x.Nachname)
													   .ThenBy(x => x.Vorname);
		List<TblBezugspersonen>? persons;
		List<Tuple<int, string>>? names;
		persons = await uow.GetTdLock(() => query.ToListAsync());
		if (persons == null || persons.Count == 0)
		{
			return Ok(Array.Empty<Tuple<int, string>>());
		}
		// Display text is surname, a space, then first name, so Meier and Anna give "Meier Anna";
		// order follows the database sort by surname, then first name.
		names = persons.Select(x => new Tuple<int, string>(x.BpersonId, x.Nachname + " " + x.Vorname)).ToList();
		return Json(names);
	}

	[HttpPost("Spalte2")]
	public async Task<IActionResult> GetSpalte2(int[] ids)
	{
		return Json(new List<Tuple<int, string>>());
	}

	[HttpGet("Filters")]
	public async Task<IActionResult> GetFilters()
	{
		using UnitOfWork uow = await _dataContext.GetUow();

		AddressFilters filters = new AddressFilters();

		List<string>? groups;
		List<string>? relations;
		List<Entry> seniors;

		List<string>? stations;
		// Groups, stations and seniors are fetched in separate locked calls; a null result leaves
		// that option list as new AddressFilters set it.
		groups = await uow.GetTdLock(() => uow.Context.TblGruppeBezugspeople
												 .Select(x => x.Bezeichnung)
												 .ToListAsync());
		if (groups != null)
		{
			filters.Gruppe.Options = groups.ToArray();
		}
		stations = await uow.GetTdLock(() => uow.Context.TblStations
											   .Select(x => x.Station)
											   .ToListAsync());
		if (stations != null)
		{
			filters.StationOptions = stations.ToArray();
		}

		seniors = await uow.GetTdLock(() => uow.Context.TblSeniors
												   .Select(x => new Entry
												   {
													   Id = x.SeniorId,
													   Name = string.Format("{0} {1}", x.Nachname, x.Vorname)
												   })
												   .ToListAsync());
		if (seniors != null)
		{
			filters.SeniorsOptions = seniors.ToArray();
		}

		// Relation names come through raw SQL run with Dapper on the connection that GetTdLock2
		// supplies, and they arrive already sorted alphabetically.
		string strSQL = "SELECT Bezeichnung FROM tblBeziehungsBezeichnung ORDER BY Bezeichnung";
		relations = await uow.GetTdLock2(async (System.Data.Common.DbConnection c) =>
		{
			IEnumerable<dynamic> rows = await SqlMapper.QueryAsync(c, strSQL);
			List<string> names = rows.Select(x => (string)x.Bezeichnung).ToList();
			return names;
		});
		if (relations != null)
		{
			filters.Beziehung.Options = relations.ToArray();
		}

		return Json(filters);
	}

	[HttpGet("Create")]
	public async Task<IActionResult> GetCreate()
	{
		// The id returned here is the one the service produced for the new person.
		int id = await _bPersonService.Create();
		return Ok(id);
	}

	[HttpPost("Delete")]
	public async Task<IActionResult> Delete([FromBody] int id)
	{
		ActionResponse result = await _bPersonService.Delete(id);
		return Json(result);
	}
}
