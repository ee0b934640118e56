/*
 * Calls the server's User, Klient, Address and Pfleger endpoints through one HttpClient and
 * returns either a decoded value or an ApiError. Most public methods delegate to GetValues for GET
 * requests or GetValuesFromPost for JSON POST bodies. Both helpers decode successful replies as
 * JSON and turn failure statuses and exceptions into ApiError values instead of throwing. The
 * public wrappers then replace a null decoded body with an empty collection or a default object.
 * GetNameOfUser skips the helpers and reads its reply as plain text.
 */
using System.Net.Http.Json;
using OneOf;
using Serilog;
using Ixletor.MainApp.Client.Models;
using Ixletor.Shared.Models;

namespace Ixletor.MainApp.Client.Services;

public class ApiService
{
  /// <summary>
  /// Every request goes through this client, so relative paths such as "api/User/name" resolve
  /// against its base address.
  /// </summary>
  private readonly HttpClient _httpClient;

  public ApiService(HttpClient client)
  {
    _httpClient = client;
  }

  /// <summary>
  /// Returns the body as raw text rather than JSON. A failure status or any exception gives an
  /// empty string, and only exceptions are logged.
  /// </summary>
  public async Task<string> GetNameOfUser()
  {
    try
    {
      var response = await _httpClient.GetAsync("api/User/name");
      if (response.IsSuccessStatusCode)
      {
        return await response.Content.ReadAsStringAsync();
      }
    }
    catch (Exception ex)
    {
      Log.Error(ex, "GetNameOfUser");
    }

    return string.Empty;
  }

  public async Task<OneOf<ApiError, int[]>> GetIdsOfKlient(SeniorFilters filters)
  {
    OneOf<ApiError, int[]> result = await GetValuesFromPost<int[], SeniorFilters>("api/Klient/Ids", filters);
    // An error passes through unchanged. A successful reply whose JSON body is null becomes an
    // empty array, so callers can iterate without a null check.
    return result.IsT1 ? result.AsT1 ?? [] : result.AsT0;
  }

  public async Task<OneOf<ApiError, Dictionary<int, string>>> GetNameOfKlient(int[] ids)
  {
    OneOf<ApiError, Dictionary<int, string>> result = await GetValuesFromPost<Dictionary<int, string>, int[]>("api/Klient/Name", ids);
    return result.IsT1 ? result.AsT1 ?? [] : result.AsT0;
  }

  public async Task<OneOf<ApiError, Tuple<int, string>[]>> GetSpalte2OfKlient(int[] ids)
  {
    OneOf<ApiError, Tuple<int, string>[]> result
      = await GetValuesFromPost<Tuple<int, string>[], int[]>("api/Klient/Spalte2", ids);
    return result.IsT1 ? result.AsT1 ?? [] : result.AsT0;
  }

  public async Task<OneOf<ApiError, int[]>> GetIdsOfAddress(AddressFilters filters)
  {
    OneOf<ApiError, int[]> result = await GetValuesFromPost<int[], AddressFilters>("api/Address/Ids", filters);
    return result.IsT1 ? result.AsT1 ?? [] : result.AsT0;
  }

  public async Task<OneOf<ApiError, Tuple<int, string>[]>> GetNameOfAddress(int[] ids)
  {
    OneOf<ApiError, Tuple<int, string>[]> result
      = await GetValuesFromPost<Tuple<int, string>[], int[]>("api/Address/Name", ids);
    return result.IsT1 ? result.AsT1 ?? [] : result.AsT0;
  }

  public async Task<OneOf<ApiError, Tuple<int, string>[]>> GetSpalte2OfAddress(int[] ids)
  {
    OneOf<ApiError, Tuple<int, string>[]> result
      = await GetValuesFromPost<Tuple<int, string>[], int[]>("api/Address/Spalte2", ids);
    return result.IsT1 ? result.AsT1 ?? [] : result.AsT0;
  }

  public async Task<OneOf<ApiError, Tuple<int, string>[]>> GetNameOfPfleger()
  {
    var result = await GetValues<Tuple<int, string>[]>("api/Pfleger/Name");
    return result.IsT1 ? result.AsT1 ?? [] : result.AsT0;
  }

  public async Task<OneOf<ApiError, SeniorFilters>> GetSeniorFilters()
  {
    var result = await GetValues<SeniorFilters>("api/Klient/Filters");
    return result.IsT1 ? result.AsT1 ?? new SeniorFilters() : result.AsT0;
  }

  public async Task<OneOf<ApiError, AddressFilters>> GetAddressFilters()
  {
    var result = await GetValues<AddressFilters>("api/Address/Filters");
    return result.IsT1 ? result.AsT1 ?? new AddressFilters() : result.AsT0;
  }

  public async Task<OneOf<ApiError, int>> CreateSenior()
  {
    // The id comes from a GET, and an int result cannot be null. A JSON null body would throw
    // while decoding, and GetValues returns that as an ApiError.
    var result = await GetValues<int>("api/Klient/Create");
    return result.IsT1 ? result.AsT1 : result.AsT0;
  }

  public async Task<OneOf<ApiError, DeleteSeniorResponse>> DeleteSenior(int id)
  {
    var result = await GetValuesFromPost<DeleteSeniorResponse, int>("api/Klient/Delete", id);
    // A null body counts as a failed deletion rather than an error, so callers checking Success
    // see false.
    return result.IsT1 ? result.AsT1 ?? new DeleteSeniorResponse { Success = false } : result.AsT0;
  }

  public async Task<OneOf<ApiError, int>> CreateAddress()
  {
    var result = await GetValues<int>("api/Address/Create");
    return result.IsT1 ? result.AsT1 : result.AsT0;
  }

  public async Task<OneOf<ApiError, ActionResponse>> DeleteAddress(int id)
  {
    var result = await GetValuesFromPost<ActionResponse, int>("api/Address/Delete", id);
    return result.IsT1 ? result.AsT1 ?? new ActionResponse { Success = false } : result.AsT0;
  }

  /// <summary>
  /// Decodes a successful body as JSON into T1. A failure status becomes an ApiError with the
  /// reason phrase, or the status code name when there is none. Exceptions, including malformed
  /// JSON, are logged and returned inside an ApiError.
  /// </summary>
  private async Task<OneOf<ApiError, T1>> GetValues<T1>(string url, bool showErrorDialog = true)
  {
    Log.Debug("GetValues <{t1}>: {url}", typeof(T1).Name, url);
    try
    {
      var response = await _httpClient.GetAsync(url);
      if (response.IsSuccessStatusCode)
      {
        return await response.Content.ReadFromJsonAsync<T1>();
      }

      return new ApiError { Message = response.ReasonPhrase ?? response.StatusCode.ToString() };
    }
    catch (Exception ex)
    {
      Log.Error(ex, "GetValues");
      return new ApiError { Message = ex.Message, Exception = ex };
    }
  }

  /// <summary>
  /// Works like GetValues, but sends postContent as the JSON request body and also logs failure
  /// responses before returning the ApiError.
  /// </summary>
  private async Task<OneOf<ApiError, T1>> GetValuesFromPost<T1, T2>(string url, T2 postContent, bool showErrorDialog = true)
  {
    Log.Debug("GetValuesFromPost <{t1},{t2}>: {url}", typeof(T1).Name, typeof(T2).Name, url);
    try
    {
      var response = await _httpClient.PostAsJsonAsync(url, postContent);
      if (response.IsSuccessStatusCode)
      {
        return await response.Content.ReadFromJsonAsync<T1>();
      }

      Log.Error("GetValuesFromPost {url}: {result}", url, response);

      return new ApiError { Message = response.ReasonPhrase ?? response.StatusCode.ToString() };
    }
    catch (Exception ex)
    {
      Log.Error(ex, "GetValuesFromPost:  ");
      return new ApiError { Message = ex.Message, Exception = ex };
    }
  }
}
