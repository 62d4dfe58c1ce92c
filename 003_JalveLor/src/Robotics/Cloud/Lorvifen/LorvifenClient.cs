/*
 * Wraps a SignalR hub connection that streams device events. The constructor builds the connection
 * with credential headers and turns each "Event" message into a RawEvent. SetupAttributeEvents
 * adds a handler that parses raw JSON with a Ralretra model and raises AttributeEvent.
 * LorvifenService creates and starts the client. Callers then use SubscribeAsync for each serial
 * number and DisposeAsync to stop.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using NLog;
using JalveLor.Format;
using JalveLor.Robotics.Cloud.Authentication;
using JalveLor.RalretraParser;

namespace JalveLor.Robotics.Cloud.Lorvifen;

public class LorvifenClient : ILorvifenClient, IAsyncDisposable
{
    private readonly Logger _logger = LogManager.GetCurrentClassLogger();

    private readonly HubConnection _connection;

    private RalretraModel? _parsingModel;

    internal LorvifenClient(string baseUrl, IUserCredentials userCredentials)
    {
        _connection = new HubConnectionBuilder()
            .WithUrl(
                $"{baseUrl}/hub",
                options =>
                {
                    // The token header is always sent. Each key header is added only when its
                    // value is non-empty.
                    options.Headers.Add("token", userCredentials.AccessToken);
                    if (!string.IsNullOrEmpty(userCredentials.XApiKey))
                    {
                        options.Headers.Add("x-api-key", userCredentials.XApiKey);
                    }

                    if (!string.IsNullOrEmpty(userCredentials.ApiKey))
                    {
                        options.Headers.Add("Ocp-Apim-Subscription-Key", userCredentials.ApiKey);
                    }
                }
            )
            .Build();

        // Registered before the connection starts. The null-conditional invoke drops events that
        // arrive while RawEvent has no subscribers.
        _connection.On<string, DateTimeOffset>(
            "Event",
            (data, eventTime) =>
                RawEvent?.Invoke(
                    this,
                    new LorvifenRawEventArgs
                    {
                        JsonData = data,
                        EventTime = eventTime,
                    }
                )
        );
    }

    public event EventHandler<LorvifenRawEventArgs>? RawEvent;

    public event EventHandler<LorvifenAttributeEventArgs>? AttributeEvent;

    public bool Connected => _connection.State == HubConnectionState.Connected;


    public async ValueTask DisposeAsync()
    {
        // Handlers and the model are cleared before stopping, so no events reach callers during
        // teardown.
        AttributeEvent = null;
        RawEvent = null;

        _parsingModel = null;

        await _connection.StopAsync();
        await _connection.DisposeAsync();
    }

    public Task SubscribeAsync(uint serialNumber)
    {
        // Calls the hub method "Subscribe" with the serial number; the connection must already be
        // started.
        return _connection.SendAsync("Subscribe", serialNumber);
    }

    public void SetupAttributeEvents(RalretraModel parsingModel, ExceptionBehavior exceptionBehavior = ExceptionBehavior.Ignore)
    {
        // Passing the same model again (by ==) returns early and adds no second handler.
        if (_parsingModel == parsingModel)
        {
            return;
        }

        _parsingModel = parsingModel;
        // The handler reads the _parsingModel field on each event, not the argument, so it always
        // uses the most recently set model.
        RawEvent += (_, args) =>
        {
            // The field is null after DisposeAsync, which is why this check exists.
            if (_parsingModel == null)
            {
                _logger.Error("Parsing model not set, skipping attribute parsing");
                return;
            }

            // The exceptionBehavior captured from this call decides how parse errors are handled
            // for every later event.
            var attributes = RalretraFormatter.DeserializeAttributes(
                args.JsonData,
                _parsingModel,
                exceptionBehavior
            );

            AttributeEvent?.Invoke(this, new LorvifenAttributeEventArgs
            {
                Attributes = attributes,
                EventTime = args.EventTime,
            });
        };
    }

    /// <summary>
    /// Internal so that only LorvifenService.ConnectAsync starts the connection; a client from
    /// ConnectAsync is already connected.
    /// </summary>
    internal async Task StartAsync(CancellationToken cancellationToken = default)
    {
        // Awaits the hub start and honours the caller's cancellation token.
        _logger.Debug("Starting SignalR connection");
        await _connection.StartAsync(cancellationToken);
    }
}
