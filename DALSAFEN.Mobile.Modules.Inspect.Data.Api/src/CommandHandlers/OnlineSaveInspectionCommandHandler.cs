/*
 * Posts a completed inspection to the API server and returns the new server ID. HandleAsync wraps
 * the inspection in nested private request types: the inspection, its components and a flat list
 * of checkpoints. It shifts a zero-offset creation time to the device's local zone and serialises
 * the result to JSON. It then posts to one of two endpoints, chosen by whether a core asset ID is
 * present. A positive integer response is a success. Any other outcome is Offline or Failed, and
 * the first failure also records the HTTP status on the inspection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using DALSAFEN.Mobile.Modules.Inspect.Common.Commands;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.RestClient;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Api.CommandHandlers
{
  class OnlineSaveInspectionCommandHandler : IOnlineCommandHandler<ISaveInspectionCommand>
  {
    private readonly IRestClientFactory _restClientFactory;
    private readonly IServiceUriProvider _uriProvider;

    public OnlineSaveInspectionCommandHandler(IRestClientFactory restClientFactory,
      IServiceUriProvider uriProvider)
    {
      _restClientFactory = restClientFactory;
      _uriProvider = uriProvider;
    }

    public async Task<IOnlineResult> HandleAsync(ISaveInspectionCommand command)
    {
      var inspectionToUpload = command.Inspection;
      var inspection = new PostInspectionApiRequest(inspectionToUpload);
      var inspectionMessage = $"inspection [{inspectionToUpload.ServerInspectionId}] | Local ID [{inspectionToUpload.Id}] {inspectionToUpload.MobileInspectionId}";
      Log.Info($"Uploading {inspectionMessage}");
      var restClient = _restClientFactory.GetAuthorizedClient("OnlineSaveInspectionCommandHandler");

      var localTransactionDate = inspection.CreatedOn;
      var localOffset = localTransactionDate.Offset;
      // A zero offset is re-expressed in the device's zone at the same instant, e.g. 12:00 +00:00
      // on a device at -05:00 becomes 07:00 -05:00; non-zero offsets are sent unchanged.
      if (localOffset.TotalSeconds == 0)
      {
        var localTransactionDateOffset = localTransactionDate.ToLocalTime();
        Log.Verbose($"OnlineSaveInspectionCommandHandler - Converting creation time {inspection.CreatedOn} to local timezone {localTransactionDateOffset}");
        inspection.CreatedOn = localTransactionDateOffset;
      }
      else
      {
        Log.Verbose($"OnlineSaveInspectionCommandHandler - Inspection creation time {inspection.CreatedOn} already has a timezone offset");
      }

      var request = new RestRequest
      {
        RequestMethod = "POST",
        Uri = new Uri($"{_uriProvider.ApiServer}/inspect/completed-inspections"),
        Body = JsonConvert.SerializeObject(inspection)
      };

      // A non-empty CoreAssetId sends the inspection to the in-the-field endpoint in place of the
      // default one.
      if ((inspection != null) && (inspection.CoreAssetId != null) && (inspection.CoreAssetId != System.Guid.Empty))
      {
        request.Uri = new Uri($"{_uriProvider.ApiServer}/inspect/in-the-field/completed-inspections");
      }

      Log.Verbose("OnlineSaveInspectionCommandHandler - Uploading JSON:\r\n" + request.Body);

      // The response body is read as an int, which is the inspection's server ID.
      var result = await restClient.SendRequestAsync<int>(request);

      if (result.IsOffine)
      {
        Log.Info($"Offline - Can't upload {inspectionMessage}");
        return OnlineResult.Offline;
      }

      // A successful response whose ID is zero or negative still falls through to the failure
      // path.
      if (result.IsSuccessful && result.Result > 0)
      {
        Log.Info($"Successfully Uploaded {inspectionMessage} - now has server ID [{result.Result}]");
        return OnlineResult.Success(result.Result);
      }

      // The first failure logs the full JSON body and stores the status in UploadError; later
      // failures log only a short line.
      if (!command.Inspection.HasUploadError)
      {
        var uploadFailureMessage = $"First upload failure of inspection {command.Inspection?.Id}. ";
        // This part is a plain string, not interpolated: string.Format fills {0} with the status
        // name and {1} with its number, e.g. "NotFound (404)".
        uploadFailureMessage += "Upload HTTP response code: {0} ({1}). Upload JSON:\r\n";

        Log.Info(string.Format(uploadFailureMessage, result?.HttpStatusCode, (int?)result?.HttpStatusCode) + request.Body);

        // UploadError stays null when the result carries no status code.
        command.Inspection.UploadError = result?.HttpStatusCode?.ToString();
      }
      else
      {
        Log.Info($"Failed uploading {result.HttpStatusCode} [{(int?)result.HttpStatusCode}] {inspectionMessage}");
      }

      return OnlineResult.Failed;
    }

    /// <summary>
    /// Its public properties make up the JSON body of the inspection post.
    /// </summary>
    private class PostInspectionApiRequest
    {
      public int StatusId { get; set; }
      public Guid? MobileInspectionId { get; set; }
      public string BranchText { get; set; }
      public int AssetId { get; set; }
      public Guid? CoreAssetId { get; set; }
      public Guid? HoursOfServiceAssetTripId { get; set; }
      public string AssetText { get; set; }
      public int FormTemplateId { get; set; }
      public string FormTemplateName { get; set; }
      public DateTimeOffset CreatedOn { get; set; }
      public int? ComplianceInspectionType { get; set; }
      public string TrailerNumber { get; set; }
      public int OperatorId { get; set; }
      public string OperatorText { get; set; }
      public double? Odometer { get; set; }
      public DateTimeOffset? OdometerReadingAsOf { get; set; }
      public double? EngineHours { get; set; }
      public DateTimeOffset? EngineHoursReadingAsOf { get; set; }
      public List<PostComponentApiRequest> Components { get; set; }

      public PostInspectionApiRequest(IInspection inspection)
      {
        // Status is 2 if any checkpoint (or dependant) failed, and 1 otherwise; a null IsFailed
        // counts as not failed.
        StatusId = inspection.Components.Any(comp => comp.Checkpoints.Any(chkpt => (chkpt.IsFailed ?? false)
          || (chkpt.Dependencies?.Any(dep => dep.IsFailed ?? false) ?? false))) ? 2 : 1;
        MobileInspectionId = inspection.MobileInspectionId;
        BranchText = inspection.AssetBranch;
        AssetId = inspection.AssetId;
        CoreAssetId = inspection.CoreAssetId;
        HoursOfServiceAssetTripId = inspection.HoursOfServiceAssetTripId;
        AssetText = inspection.AssetText;
        FormTemplateId = inspection.FormTemplateId;
        FormTemplateName = inspection.FormTemplateName;
        // The server's CreatedOn is the inspection's InspectedOn, which HandleAsync may shift to
        // local time before serialising.
        CreatedOn = inspection.InspectedOn;
        // The enum is cast to its integer value; a null inspection type stays null.
        ComplianceInspectionType = (int?) inspection.InspectionType;
        TrailerNumber = inspection.TrailerNumber;
        OperatorId = inspection.OperatorId;
        OperatorText = inspection.InspectedBy;
        Odometer = inspection.Odometer;
        OdometerReadingAsOf = inspection.OdometerReadingAsOf;
        EngineHours = inspection.EngineHours;
        EngineHoursReadingAsOf = inspection.EngineHoursReadingAsOf;
        Components = inspection.Components.Select(component => new PostComponentApiRequest(component)).ToList();
      }
    }

    /// <summary>
    /// Its properties make up one component entry in the inspection post.
    /// </summary>
    private class PostComponentApiRequest
    {
      public string Name { get; set; }
      public int SortOrder { get; set; }
      public int IconId { get; set; }
      /// <summary>
      /// Serialised under the name "componentId" instead of the property name.
      /// </summary>
      [JsonProperty("componentId")] public int FormTemplateComponentId { get; set; }
      public Guid? ExternalGuid { get; set; }
      public List<PostCheckpointApiRequest> Checkpoints { get; set; }

      /// <summary>
      /// With checkpoints A (dependants B, C) and D, the list is A, B, C, D, so each parent comes
      /// just before its dependants.
      /// </summary>
      public PostComponentApiRequest(IInspectionComponent component)
      {
        Name = component.Name;
        SortOrder = component.SortOrder;
        IconId = component.IconId;
        FormTemplateComponentId = component.FormTemplateComponentId;
        ExternalGuid = component.ExternalGuid;
        // Dependants go in the same flat list, linked to their parent by ParentExternalGuid.
        Checkpoints = component.Checkpoints
          .SelectMany(chkpt => new[] { (IInspectionCheckpoint)chkpt }.Concat(chkpt.Dependencies ?? Enumerable.Empty<IInspectionCheckpoint>()))
          .Select(chkpt => new PostCheckpointApiRequest(chkpt)).ToList();
      }
    }

    /// <summary>
    /// Its properties make up one checkpoint entry, for parents and dependants alike.
    /// </summary>
    private class PostCheckpointApiRequest
    {
      public string Prompt { get; set; }
      public int TypeId { get; set; }
      public int SortOrder { get; set; }
      public bool? IsFailure { get; set; }
      public bool IsRequired { get; set; }
      public string Value { get; set; }
      /// <summary>
      /// These get-only properties are set once in the constructor and still serialised; this one
      /// is named "checkpointId".
      /// </summary>
      [JsonProperty("checkpointId")] public long FormTemplateComponentCheckpointId { get; }
      public bool ShouldAlertOnFailure { get; }
      public bool IsCritical { get; set; }
      public Guid? ExternalGuid { get; set; }
      public Guid? ParentExternalGuid { get; set; }

      public PostCheckpointApiRequest(IInspectionCheckpoint checkpoint)
      {
        Prompt = checkpoint.Prompt;
        TypeId = checkpoint.TypeId;
        SortOrder = checkpoint.SortOrder;
        // A null failure state is sent as false.
        IsFailure = checkpoint.IsFailed ?? false;
        IsRequired = checkpoint.IsRequired;
        FormTemplateComponentCheckpointId = checkpoint.FormTemplateComponentCheckpointId;
        ShouldAlertOnFailure = checkpoint.ShouldAlertOnFailure;
        IsCritical = checkpoint.IsCritical;
        ExternalGuid = checkpoint.ExternalGuid;
        ParentExternalGuid = checkpoint.ParentExternalGuid;

        // The value sent depends on the checkpoint type: an image sends the file name, a checkbox
        // sends its failure state as text, and any other type sends its raw value.
        if (checkpoint.Type.IsImageType)
        {
          Value = (checkpoint.LocalImageFile == null) ? null : Path.GetFileName(checkpoint.LocalImageFile);
          Console.WriteLine("[OnlineSaveComponentCommandHandler+PostCheckpointApiRequest]++++++ Image Local=[" + checkpoint.LocalImageFile + "]Value=[" + Value + "]");
          return;
        }

        if (checkpoint.Type.Equals(CheckpointType.Checkbox))
        {
          // Formats as "True" or "False", with null counted as "False".
          Value = $"{checkpoint.IsFailed ?? false}";
          return;
        }

        Value = checkpoint.Value;
      }
    }
  }
}
