/*
 * Wraps a remote mower-ownership HTTP API as static async calls for users, teams, mowers and
 * groups. Each method builds a URL from the shared base address in _serviceUrl, sends a GET, POST
 * or DELETE through the shared _client with the caller's UserProfile, and turns the response into
 * a model, a list or a bool. Initialize can switch the base address before requests are made;
 * until it is called, the live constant is used. Every method takes a throwException flag: when
 * true, failures reach the caller as exceptions; when false, they end in a null or false result,
 * and most of them are logged.
 */
#nullable disable warnings

using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using JalveLor.Exceptions;
using JalveLor.Robotics.Cloud.Authentication;

namespace JalveLor.Robotics.Cloud.MowerOwnership
{
  /// <summary>
  /// The only state is the base address and the shared client and logger, so every call reads
  /// whatever address was set most recently.
  /// </summary>
  public static class MowerOwnershipService
  {
    /// <summary>
    /// Receives the swallowed exceptions and non-success reason phrases when a caller passes
    /// throwException as false.
    /// </summary>
    private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Fetched once, when the class is first used, and reused by every request here. Credentials
    /// are not held in this class; each call hands its UserProfile to the credentialed helper
    /// methods instead.
    /// </summary>
    private static readonly HttpClient _client = HttpClientSingleton.GetInstance();
    /// <summary>
    /// Read each time a URL is built, so a later Initialize call only affects requests that start
    /// after it. Endpoint paths are appended directly with no separator, so the value must end in a
    /// slash.
    /// </summary>
    private static string _serviceUrl = LiveUrl;

    /// <summary>
    /// Both constants end in a slash, which the concatenated endpoint paths depend on.
    /// </summary>
    public const string LiveUrl = "https://api.example/mowerownership/";
    public const string StagingUrl = "https://staging-api.example/";

    /// <summary>
    /// Calling with no argument, or with null, restores LiveUrl. Any other string is stored as
    /// given, including StagingUrl or a custom address.
    /// </summary>
    public static void Initialize(string url = null)
    {
      // use the passed-in value, or fall back to the default (live)
      _serviceUrl = url ?? LiveUrl;
    }

    /// <summary>
    /// Returns the deserialized access model on success. On any failure it throws when
    /// throwException is true, and otherwise logs the problem and returns null. The other
    /// object-returning methods follow the same pattern.
    /// </summary>
    public static async Task<MowerOwnerShipAccessModel> UserHasAccessToMower(string email, uint serialNumber, UserProfile userProfile, CancellationToken cancellationToken, bool throwException = false)
    {
      try
      {
        // This is the only method that lower-cases the email, using the current culture. For
        // example, serial 1234 yields "users/hasaccesstomower?email=<lower-cased
        // email>&serialNumber=1234". A null email throws here, inside the try, so it becomes a
        // logged null unless throwException is set.
        string url = $"{_serviceUrl}users/hasaccesstomower?email={email.ToLower()}&serialNumber={serialNumber}";
        var response = await _client.GetWithUserCredentialsAsync(url, userProfile, cancellationToken);
        if (response.IsSuccessStatusCode)
        {
          var content = await response.Content.ReadAsStringAsync();
          // A success status with a blank or whitespace-only body counts as a failure. The
          // exception thrown here is caught by the catch below, so with throwException false it
          // also becomes a logged null.
          if (string.IsNullOrWhiteSpace(content))
          {
            throw new JalveLorHttpContentEmptyException("Response content was empty from " + url);
          }

          // Malformed JSON makes the deserializer throw, and that exception also ends up in the
          // catch below.
          return JsonConvert.DeserializeObject<MowerOwnerShipAccessModel>(content);
        }
        else
        {
          if (throwException)
          {
            // This is thrown inside the try, so it passes through the catch and is rethrown there
            // unchanged.
            throw new JalveLorHttpException("Got non-success status code when trying to get UserHasAccessToMower", response.StatusCode);
          }
          else
          {
            // After logging, control falls past the catch to the final return null.
            _logger.Error("Got error when trying to get access information. " + response.ReasonPhrase);
          }
        }
      }
      catch (Exception e)
      {
        // This also catches the cancellation exception raised through the token, so with
        // throwException false a cancelled call returns null like any other failure.
        if (throwException)
        {
          // A bare throw keeps the original stack trace.
          throw;
        }
        else
        {
          _logger.Error(e);
        }
      }

      // Reached only after a logged non-success status or a swallowed exception.
      return null;
    }

    /// <summary>
    /// Follows the same flow as UserHasAccessToMower, with no query parameters. A null result means
    /// failure. An empty JSON array passes the blank-body check and yields an empty list, so
    /// callers can tell "none" apart from "failed".
    /// </summary>
    public static async Task<List<MowerOwnershipTeamModel>> GetAllTeams(UserProfile userProfile, CancellationToken cancellationToken, bool throwException = false)
    {
      try
      {
        var url = _serviceUrl + "users/allteams";
        // This is a GET through the credentialed helper, so the UserProfile decides which identity
        // the request is made as.
        var response = await _client.GetWithUserCredentialsAsync(url, userProfile, cancellationToken);
        if (response.IsSuccessStatusCode)
        {
          var content = await response.Content.ReadAsStringAsync();
          if (string.IsNullOrWhiteSpace(content))
          {
            throw new JalveLorHttpContentEmptyException("Response content was empty from " + url);
          }

          return JsonConvert.DeserializeObject<List<MowerOwnershipTeamModel>>(content);
        }
        else
        {
          if (throwException)
          {
            throw new JalveLorHttpException("Got non-success status code when trying to get UserHasAccessToMower", response.StatusCode);
          }
          else
          {
            _logger.Error("Got error when trying to get access information. " + response.ReasonPhrase);
          }
        }

      }
      catch (Exception e)
      {
        if (throwException)
        {
          throw;
        }
        else
        {
          _logger.Error(e);
        }
      }

      return null;
    }

    /// <summary>
    /// Same request and error flow as GetAllTeams, against the mowers/allgroups path.
    /// </summary>
    public static async Task<List<MowerOwnershipGroupModel>> GetAllGroups(UserProfile userProfile, CancellationToken cancellationToken, bool throwException = false)
    {
      try
      {
        var url = _serviceUrl + "mowers/allgroups";
        var response = await _client.GetWithUserCredentialsAsync(url, userProfile, cancellationToken);
        if (response.IsSuccessStatusCode)
        {
          var content = await response.Content.ReadAsStringAsync();
          if (string.IsNullOrWhiteSpace(content))
          {
            throw new JalveLorHttpContentEmptyException("Response content was empty from " + url);
          }

          return JsonConvert.DeserializeObject<List<MowerOwnershipGroupModel>>(content);
        }
        else
        {
          if (throwException)
          {
            throw new JalveLorHttpException("Got non-success status code when trying to get GetAllGroups", response.StatusCode);
          }
          else
          {
            _logger.Error("Got error when trying to get access information. " + response.ReasonPhrase);
          }
        }

      }
      catch (Exception e)
      {
        if (throwException)
        {
          throw;
        }
        else
        {
          _logger.Error(e);
        }
      }

      return null;
    }

    /// <summary>
    /// Same request and error flow as GetAllTeams, against the users/all path.
    /// </summary>
    public static async Task<List<MowerOwnershipUserModel>> GetAllUsers(UserProfile userProfile, CancellationToken cancellationToken, bool throwException = false)
    {
      try
      {
        var url = _serviceUrl + "users/all";
        var response = await _client.GetWithUserCredentialsAsync(url, userProfile, cancellationToken);
        if (response.IsSuccessStatusCode)
        {
          var content = await response.Content.ReadAsStringAsync();
          if (string.IsNullOrWhiteSpace(content))
          {
            throw new JalveLorHttpContentEmptyException("Response content was empty from " + url);
          }

          return JsonConvert.DeserializeObject<List<MowerOwnershipUserModel>>(content);
        }
        else
        {
          if (throwException)
          {
            throw new JalveLorHttpException("Got non-success status code when trying to get GetAllUsers", response.StatusCode);
          }
          else
          {
            _logger.Error("Got error when trying to get access information. " + response.ReasonPhrase);
          }
        }

      }
      catch (Exception e)
      {
        if (throwException)
        {
          throw;
        }
        else
        {
          _logger.Error(e);
        }
      }

      return null;
    }

    /// <summary>
    /// Same request and error flow as GetAllTeams, against the mowers/all path.
    /// </summary>
    public static async Task<List<MowerOwnershipMowerModel>> GetAllMowers(UserProfile userProfile, CancellationToken cancellationToken, bool throwException = false)
    {
      try
      {
        var url = _serviceUrl + "mowers/all";
        var response = await _client.GetWithUserCredentialsAsync(url, userProfile, cancellationToken);
        if (response.IsSuccessStatusCode)
        {
          var content = await response.Content.ReadAsStringAsync();
          if (string.IsNullOrWhiteSpace(content))
          {
            throw new JalveLorHttpContentEmptyException("Response content was empty from " + url);
          }

          return JsonConvert.DeserializeObject<List<MowerOwnershipMowerModel>>(content);
        }
        else
        {
          if (throwException)
          {
            throw new JalveLorHttpException("Got non-success status code when trying to get GetAllMowers", response.StatusCode);
          }
          else
          {
            _logger.Error("Got error when trying to get access information. " + response.ReasonPhrase);
          }
        }

      }
      catch (Exception e)
      {
        if (throwException)
        {
          throw;
        }
        else
        {
          _logger.Error(e);
        }
      }

      return null;
    }

    /// <summary>
    /// Sends a POST with no body; the email travels only in the query string and is appended as
    /// given, without lower-casing. On success the created user comes back as JSON and is
    /// deserialized. A blank body is treated as a failure, just as in the GET methods.
    /// </summary>
    public static async Task<MowerOwnershipUserModel> CreateUser(string email, UserProfile userProfile, CancellationToken cancellationToken, bool throwException = false)
    {
      try
      {
        var url = _serviceUrl + "users/Create?email=" + email;

        // Passing null content sends the POST with no body.
        var response = await _client.PostWithCredentialsAsync(url, null, userProfile, cancellationToken);
        if (response.IsSuccessStatusCode)
        {
          var content = await response.Content.ReadAsStringAsync();
          if (string.IsNullOrWhiteSpace(content))
          {
            throw new JalveLorHttpContentEmptyException("Response content was empty from " + url);
          }

          return JsonConvert.DeserializeObject<MowerOwnershipUserModel>(content);
        }
        else
        {
          if (throwException)
          {
            throw new JalveLorHttpException("Got non-success status code when trying to get CreateUser", response.StatusCode);
          }
          else
          {
            _logger.Error("Got error when trying to get access information. " + response.ReasonPhrase);
          }
        }

      }
      catch (Exception e)
      {
        if (throwException)
        {
          throw;
        }
        else
        {
          _logger.Error(e);
        }
      }

      return null;
    }

    /// <summary>
    /// Success depends only on the status code; the response body is never read. For example,
    /// newLockStatus true is formatted as "newLockStatus=True", and groupId uses the default
    /// hyphenated 36-character Guid form.
    /// </summary>
    public static async Task<bool> SetLockForGroup(Guid groupId, bool newLockStatus, UserProfile userProfile, CancellationToken cancellationToken, bool throwException = false)
    {
      try
      {
        var url = $"{_serviceUrl}mowers/SetGroupLock?groupId={groupId}&newLockStatus={newLockStatus}";
        var response = await _client.PostWithCredentialsAsync(url, null, userProfile, cancellationToken);
        if (response.IsSuccessStatusCode)
        {
          // The body is never read here, so true means only that the server answered with a 2xx
          // status.
          return true;
        }
        else
        {
          if (throwException)
          {
            throw new JalveLorHttpException("Got non-success status code when trying to get SetLockForGroup", response.StatusCode);
          }
          else
          {
            _logger.Error("Got error when trying to get access information. " + response.ReasonPhrase);
          }
        }

      }
      catch (Exception e)
      {
        if (throwException)
        {
          throw;
        }
        else
        {
          _logger.Error(e);
        }
      }

      // False covers both a logged non-success status and a swallowed exception, so callers cannot
      // tell them apart without passing throwException.
      return false;
    }

    /// <summary>
    /// The group name goes into the query string as given, and locked becomes "True" or "False".
    /// The created group is read back from the response body, and a blank body counts as a failure.
    /// </summary>
    public static async Task<MowerOwnershipGroupModel> CreateGroup(string groupName, bool locked, UserProfile userProfile, CancellationToken cancellationToken, bool throwException = false)
    {
      try
      {
        var url = $"{_serviceUrl}mowers/CreateGroup?groupName={groupName}&locked={locked}";
        var response = await _client.PostWithCredentialsAsync(url, null, userProfile, cancellationToken);
        if (response.IsSuccessStatusCode)
        {
          var content = await response.Content.ReadAsStringAsync();
          if (string.IsNullOrWhiteSpace(content))
          {
            throw new JalveLorHttpContentEmptyException("Response content was empty from " + url);
          }

          return JsonConvert.DeserializeObject<MowerOwnershipGroupModel>(content);
        }
        else
        {
          if (throwException)
          {
            throw new JalveLorHttpException("Got non-success status code when trying to get CreateGroup", response.StatusCode);
          }
          else
          {
            _logger.Error("Got error when trying to get access information. " + response.ReasonPhrase);
          }
        }

      }
      catch (Exception e)
      {
        if (throwException)
        {
          throw;
        }
        else
        {
          _logger.Error(e);
        }
      }

      return null;
    }

    /// <summary>
    /// Serializes the whole model with default Newtonsoft settings into a UTF-8 JSON body. It
    /// returns true on any 2xx status without reading the response.
    /// </summary>
    public static async Task<bool> CreateMower(MowerOwnershipMowerModel mowerModel, UserProfile userProfile, CancellationToken cancellationToken, bool throwException = false)
    {
      try
      {
        var url = _serviceUrl + "mowers/Create";

        var jsonPayload = JsonConvert.SerializeObject(mowerModel);
        // The explicit application/json media type is sent as the request's content type so the
        // body can be read as JSON.
        var content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");

        var response = await _client.PostWithCredentialsAsync(url, content, userProfile, cancellationToken);
        if (response.IsSuccessStatusCode)
        {
          return true;
        }
        else
        {
          if (throwException)
          {
            throw new JalveLorHttpException("Got non-success status code when trying to get CreateMower", response.StatusCode);
          }
          else
          {
            _logger.Error("Got error when trying to get access information. " + response.ReasonPhrase);
          }
        }

      }
      catch (Exception e)
      {
        if (throwException)
        {
          throw;
        }
        else
        {
          _logger.Error(e);
        }
      }

      return false;
    }

    /// <summary>
    /// Same shape as CreateMower: the full model is serialized as the body and posted to the
    /// mowers/Update path, and the result is true or false from the status code alone.
    /// </summary>
    public static async Task<bool> UpdatedMowerAsync(MowerOwnershipMowerModel mowerModel, UserProfile userProfile, CancellationToken cancellationToken, bool throwException = false)
    {
      try
      {
        var url = _serviceUrl + "mowers/Update";

        var jsonPayload = JsonConvert.SerializeObject(mowerModel);
        var content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");

        var response = await _client.PostWithCredentialsAsync(url, content, userProfile, cancellationToken);
        if (response.IsSuccessStatusCode)
        {
          return true;
        }
        else
        {
          if (throwException)
          {
            throw new JalveLorHttpException("Got non-success status code when trying to get CreateMower", response.StatusCode);
          }
          else
          {
            _logger.Error("Got error when trying to get access information. " + response.ReasonPhrase);
          }
        }

      }
      catch (Exception e)
      {
        if (throwException)
        {
          throw;
        }
        else
        {
          _logger.Error(e);
        }
      }

      return false;
    }

    /// <summary>
    /// The team name is appended to the query string as given, and the new team is deserialized
    /// from the response. A blank body is treated as a failure and takes the same path as other
    /// errors.
    /// </summary>
    public static async Task<MowerOwnershipTeamModel> CreateTeamAsync(string teamName, UserProfile userProfile, CancellationToken cancellationToken, bool throwException = false)
    {
      try
      {
        var url = _serviceUrl + "users/CreateTeam?teamName=" + teamName;
        var response = await _client.PostWithCredentialsAsync(url, null, userProfile, cancellationToken);
        if (response.IsSuccessStatusCode)
        {
          var content = await response.Content.ReadAsStringAsync();
          if (string.IsNullOrWhiteSpace(content))
          {
            throw new JalveLorHttpContentEmptyException("Response content was empty from " + url);
          }

          return JsonConvert.DeserializeObject<MowerOwnershipTeamModel>(content);
        }
        else
        {
          if (throwException)
          {
            throw new JalveLorHttpException("Got non-success status code when trying to get CreateTeamAsync", response.StatusCode);
          }
          else
          {
            _logger.Error("Got error when trying to get access information. " + response.ReasonPhrase);
          }
        }

      }
      catch (Exception e)
      {
        if (throwException)
        {
          throw;
        }
        else
        {
          _logger.Error(e);
        }
      }

      return null;
    }

    /// <summary>
    /// The team id goes in the query string and the emails go in the body as a JSON array. For
    /// example, two emails serialize as a two-element string array, an empty list as "[]", and a
    /// null list as "null".
    /// </summary>
    public static async Task<bool> LinkUsersToTeam(Guid teamId, List<string> emails, UserProfile userProfile, CancellationToken cancellationToken, bool throwException = false)
    {
      try
      {
        var url = $"{_serviceUrl}users/AddUsersToTeam?teamId={teamId}";

        // No emails are lower-cased here, unlike in UserHasAccessToMower, so the service receives
        // them exactly as the caller supplied them.
        var jsonPayload = JsonConvert.SerializeObject(emails);
        var content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");

        var response = await _client.PostWithCredentialsAsync(url, content, userProfile, cancellationToken);
        if (response.IsSuccessStatusCode)
        {
          return true;
        }
        else
        {
          if (throwException)
          {
            throw new JalveLorHttpException("Got non-success status code when trying to get LinkUsersToTeam", response.StatusCode);
          }
          else
          {
            _logger.Error("Got error when trying to get access information. " + response.ReasonPhrase);
          }
        }

      }
      catch (Exception e)
      {
        if (throwException)
        {
          throw;
        }
        else
        {
          _logger.Error(e);
        }
      }

      return false;
    }

    /// <summary>
    /// The serial numbers are serialized as a JSON number array; for example, 101 and 102 become
    /// "[101,102]". They are int here, whereas UserHasAccessToMower takes a uint, so callers
    /// holding uint serials must convert.
    /// </summary>
    public static async Task<bool> LinkMowersToGroup(Guid groupId, List<int> serialNumbers, UserProfile userProfile, CancellationToken cancellationToken, bool throwException = false)
    {
      try
      {
        var url = $"{_serviceUrl}mowers/AddToGroup?groupId={groupId}";

        var jsonPayload = JsonConvert.SerializeObject(serialNumbers);
        var content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");

        var response = await _client.PostWithCredentialsAsync(url, content, userProfile, cancellationToken);
        if (response.IsSuccessStatusCode)
        {
          return true;
        }
        else
        {
          if (throwException)
          {
            throw new JalveLorHttpException("Got non-success status code when trying to get LinkMowersToGroup", response.StatusCode);
          }
          else
          {
            _logger.Error("Got error when trying to get access information. " + response.ReasonPhrase);
          }
        }

      }
      catch (Exception e)
      {
        if (throwException)
        {
          throw;
        }
        else
        {
          _logger.Error(e);
        }
      }

      return false;
    }

    /// <summary>
    /// Each team Guid serializes as a quoted hyphenated string inside a JSON array. The group id
    /// goes in the query string in the same format.
    /// </summary>
    public static async Task<bool> LinkTeamsToGroup(Guid groupId, List<Guid> teamIds, UserProfile userProfile, CancellationToken cancellationToken, bool throwException = false)
    {
      try
      {
        var url = $"{_serviceUrl}mowers/LinkTeamsToGroup?groupId={groupId}";

        var jsonPayload = JsonConvert.SerializeObject(teamIds);
        var content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");

        var response = await _client.PostWithCredentialsAsync(url, content, userProfile, cancellationToken);
        if (response.IsSuccessStatusCode)
        {
          return true;
        }
        else
        {
          if (throwException)
          {
            throw new JalveLorHttpException("Got non-success status code when trying to get LinkTeamsToGroup", response.StatusCode);
          }
          else
          {
            _logger.Error("Got error when trying to get access information. " + response.ReasonPhrase);
          }
        }

      }
      catch (Exception e)
      {
        if (throwException)
        {
          throw;
        }
        else
        {
          _logger.Error(e);
        }
      }

      return false;
    }

    /// <summary>
    /// Mirrors LinkTeamsToGroup, with the same body and query format, against the
    /// mowers/UnlinkTeamsFromGroup path.
    /// </summary>
    public static async Task<bool> RemoveTeamsFromGroup(Guid groupId, List<Guid> teamIds, UserProfile userProfile, CancellationToken cancellationToken, bool throwException = false)
    {
      try
      {
        var url = $"{_serviceUrl}mowers/UnlinkTeamsFromGroup?groupId={groupId}";

        var jsonPayload = JsonConvert.SerializeObject(teamIds);
        var content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");

        var response = await _client.PostWithCredentialsAsync(url, content, userProfile, cancellationToken);
        if (response.IsSuccessStatusCode)
        {
          return true;
        }
        else
        {
          if (throwException)
          {
            throw new JalveLorHttpException("Got non-success status code when trying to get RemoveTeamsFromGroup", response.StatusCode);
          }
          else
          {
            _logger.Error("Got error when trying to get access information. " + response.ReasonPhrase);
          }
        }

      }
      catch (Exception e)
      {
        if (throwException)
        {
          throw;
        }
        else
        {
          _logger.Error(e);
        }
      }

      return false;
    }

    /// <summary>
    /// Mirrors LinkMowersToGroup, with the same int-array body, against the mowers/RemoveFromGroup
    /// path.
    /// </summary>
    public static async Task<bool> RemoveMowersFromGroup(Guid groupId, List<int> serialNumbers, UserProfile userProfile, CancellationToken cancellationToken, bool throwException = false)
    {
      try
      {
        var url = $"{_serviceUrl}mowers/RemoveFromGroup?groupId={groupId}";

        var jsonPayload = JsonConvert.SerializeObject(serialNumbers);
        var content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");

        var response = await _client.PostWithCredentialsAsync(url, content, userProfile, cancellationToken);
        if (response.IsSuccessStatusCode)
        {
          return true;
        }
        else
        {
          if (throwException)
          {
            throw new JalveLorHttpException("Got non-success status code when trying to get RemoveMowersFromGroup", response.StatusCode);
          }
          else
          {
            _logger.Error("Got error when trying to get access information. " + response.ReasonPhrase);
          }
        }

      }
      catch (Exception e)
      {
        if (throwException)
        {
          throw;
        }
        else
        {
          _logger.Error(e);
        }
      }

      return false;
    }

    /// <summary>
    /// Mirrors LinkUsersToTeam, with the same email-array body and team id in the query string,
    /// against the users/RemoveUsersFromTeam path.
    /// </summary>
    public static async Task<bool> RemoveUsersFromTeamAsync(Guid teamId, List<string> emails, UserProfile userProfile, CancellationToken cancellationToken, bool throwException = false)
    {
      try
      {
        var url = $"{_serviceUrl}users/RemoveUsersFromTeam?teamId={teamId}";

        var jsonPayload = JsonConvert.SerializeObject(emails);
        var content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");

        var response = await _client.PostWithCredentialsAsync(url, content, userProfile, cancellationToken);
        if (response.IsSuccessStatusCode)
        {
          return true;
        }
        else
        {
          if (throwException)
          {
            throw new JalveLorHttpException("Got non-success status code when trying to get RemoveUsersFromTeamAsync", response.StatusCode);
          }
          else
          {
            _logger.Error("Got error when trying to get access information. " + response.ReasonPhrase);
          }
        }

      }
      catch (Exception e)
      {
        if (throwException)
        {
          throw;
        }
        else
        {
          _logger.Error(e);
        }
      }

      return false;
    }

    /// <summary>
    /// Sends a DELETE with the id only in the query string; no body is sent or read, and the status
    /// code alone decides the result.
    /// </summary>
    public static async Task<bool> DeleteGroupAsync(Guid groupId, UserProfile userProfile, CancellationToken cancellationToken, bool throwException = false)
    {
      try
      {
        var url = $"{_serviceUrl}mowers/DeleteGroup?groupId={groupId}";
        var response = await _client.DeleteWithUserCredentialsAsync(url, userProfile, cancellationToken);
        if (response.IsSuccessStatusCode)
        {
          return true;
        }
        else
        {
          if (throwException)
          {
            throw new JalveLorHttpException("Got non-success status code when trying to get DeleteGroupAsync", response.StatusCode);
          }
          else
          {
            _logger.Error("Got error when trying to get access information. " + response.ReasonPhrase);
          }
        }

      }
      catch (Exception e)
      {
        if (throwException)
        {
          throw;
        }
        else
        {
          _logger.Error(e);
        }
      }

      return false;
    }

    /// <summary>
    /// Same flow as DeleteGroupAsync. The int serial number is formatted in decimal into the query
    /// string.
    /// </summary>
    public static async Task<bool> DeleteMowerAsync(int serialNumber, UserProfile userProfile, CancellationToken cancellationToken, bool throwException = false)
    {
      try
      {
        var url = $"{_serviceUrl}mowers/Delete?serialNumber={serialNumber}";
        var response = await _client.DeleteWithUserCredentialsAsync(url, userProfile, cancellationToken);
        if (response.IsSuccessStatusCode)
        {
          return true;
        }
        else
        {
          if (throwException)
          {
            throw new JalveLorHttpException("Got non-success status code when trying to get DeleteMowerAsync", response.StatusCode);
          }
          else
          {
            _logger.Error("Got error when trying to get access information. " + response.ReasonPhrase);
          }
        }

      }
      catch (Exception e)
      {
        if (throwException)
        {
          throw;
        }
        else
        {
          _logger.Error(e);
        }
      }

      return false;
    }

    /// <summary>
    /// Uses a shorter error flow than the methods above. A non-success status with throwException
    /// false returns null straight away and writes no log entry. There is no blank-body check
    /// before deserializing.
    /// </summary>
    public static async Task<List<SimpleGroup>> GetGroupsForMower(int serialNumber, UserProfile userProfile, CancellationToken cancellationToken, bool throwException = false)
    {
      try
      {
        var url = $"{_serviceUrl}mowers/GetGroupsForMower?serialNumber={serialNumber}";
        var response = await _client.GetWithUserCredentialsAsync(url, userProfile, cancellationToken);

        if (!response.IsSuccessStatusCode)
        {
          if (throwException)
          {
            // The exception is built from the response and thrown inside the try, so the catch
            // below rethrows it.
            throw await JalveLorHttpException.CreateFromResponseAsync(response);
          }
          else
          {
            // Returning from inside the try skips the catch, which is why this path is not logged.
            return null;
          }
        }
        // Cancellation while the body is being read, or malformed JSON, lands in the catch below.
        return JsonConvert.DeserializeObject<List<SimpleGroup>>(await response.Content.ReadAsStringAsync());
      }
      catch (Exception e)
      {
        if (throwException)
        {
          throw;
        }
        else
        {
          _logger.Error(e);
        }
      }

      return null;
    }

    /// <summary>
    /// Same flow as DeleteGroupAsync, keyed by team id and sent to the DeleteTeam path under Users.
    /// </summary>
    public static async Task<bool> DeleteTeamAsync(Guid teamId, UserProfile userProfile, CancellationToken cancellationToken, bool throwException = false)
    {
      try
      {
        var url = $"{_serviceUrl}Users/DeleteTeam?teamId={teamId}";
        var response = await _client.DeleteWithUserCredentialsAsync(url, userProfile, cancellationToken);

        if (response.IsSuccessStatusCode)
        {
          return true;
        }
        else
        {
          if (throwException)
          {
            throw new JalveLorHttpException("Got non-success status code when trying to get DeleteTeamAsync", response.StatusCode);
          }
          else
          {
            _logger.Error("Got error when trying to get access information. " + response.ReasonPhrase);
          }
        }
      }
      catch (Exception e)
      {
        if (throwException)
        {
          throw;
        }
        else
        {
          _logger.Error(e);
        }
      }

      return false;
    }

    /// <summary>
    /// The email is appended to the query string as given. A null email concatenates as nothing
    /// rather than throwing.
    /// </summary>
    public static async Task<bool> DeleteUserAsync(string email, UserProfile userProfile, CancellationToken cancellationToken, bool throwException = false)
    {
      try
      {
        var url = _serviceUrl + "users/Delete?email=" + email;
        var response = await _client.DeleteWithUserCredentialsAsync(url, userProfile, cancellationToken);

        if (response.IsSuccessStatusCode)
        {
          return true;
        }
        else
        {
          if (throwException)
          {
            throw new JalveLorHttpException("Got non-success status code when trying to get DeleteUserAsync", response.StatusCode);
          }
          else
          {
            _logger.Error("Got error when trying to get access information. " + response.ReasonPhrase);
          }
        }
      }
      catch (Exception e)
      {
        if (throwException)
        {
          throw;
        }
        else
        {
          _logger.Error(e);
        }
      }

      return false;
    }

    /// <summary>
    /// Same short error flow as GetGroupsForMower: an unlogged null on a non-success status, and an
    /// exception built from the response when throwException is set.
    /// </summary>
    public static async Task<List<MinimalMowerGroup>> GetMowerGroupsForUserAsync(string email, UserProfile userProfile, CancellationToken cancellationToken, bool throwException = false)
    {
      try
      {
        var url = _serviceUrl + "users/GetMowerGroupsForUser?email=" + email;
        var response = await _client.GetWithUserCredentialsAsync(url, userProfile, cancellationToken);

        if (!response.IsSuccessStatusCode)
        {
          if (throwException)
          {
            throw await JalveLorHttpException.CreateFromResponseAsync(response);
          }
          else
          {
            return null;
          }
        }
        return JsonConvert.DeserializeObject<List<MinimalMowerGroup>>(await response.Content.ReadAsStringAsync());
      }
      catch (Exception e)
      {
        if (throwException)
        {
          throw;
        }
        else
        {
          _logger.Error(e);
        }
      }

      return null;
    }

    /// <summary>
    /// Same short error flow as GetGroupsForMower, returning the user's teams as full team models.
    /// </summary>
    public static async Task<List<MowerOwnershipTeamModel>> GetTeamsForUserAsync(string email, UserProfile userProfile, CancellationToken cancellationToken, bool throwException = false)
    {
      try
      {
        var url = _serviceUrl + "users/teams?email=" + email;
        var response = await _client.GetWithUserCredentialsAsync(url, userProfile, cancellationToken);

        if (!response.IsSuccessStatusCode)
        {
          if (throwException)
          {
            throw await JalveLorHttpException.CreateFromResponseAsync(response);
          }
          else
          {
            return null;
          }
        }
        return JsonConvert.DeserializeObject<List<MowerOwnershipTeamModel>>(await response.Content.ReadAsStringAsync());
      }
      catch (Exception e)
      {
        if (throwException)
        {
          throw;
        }
        else
        {
          _logger.Error(e);
        }
      }

      return null;
    }

    /// <summary>
    /// Same short error flow as GetGroupsForMower. The result is a plain list of int serial
    /// numbers.
    /// </summary>
    public static async Task<List<int>> GetMowersForUser(string email, UserProfile userProfile, CancellationToken cancellationToken, bool throwException = false)
    {
      try
      {
        var url = _serviceUrl + "users/GetMowersForUser?email=" + email;
        var response = await _client.GetWithUserCredentialsAsync(url, userProfile, cancellationToken);

        if (!response.IsSuccessStatusCode)
        {
          if (throwException)
          {
            throw await JalveLorHttpException.CreateFromResponseAsync(response);
          }
          else
          {
            return null;
          }
        }
        return JsonConvert.DeserializeObject<List<int>>(await response.Content.ReadAsStringAsync());
      }
      catch (Exception e)
      {
        // This catch logs before checking the flag, so here an exception is logged even when it is
        // then rethrown to the caller.
        _logger.Error(e);
        if (throwException)
        {
          throw;
        }
      }

      // Reached only after a swallowed exception, because a non-success status already returned
      // null inside the try.
      return null;
    }
  }
}
