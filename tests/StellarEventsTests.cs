/*
 * xUnit checks that the generated reflection data for the events schema matches its C# classes,
 * that messages survive a binary round trip, and that field lookup and JSON use schema names.
 * Message resolves descriptors by name, so parsing goes through reflection rather than the static
 * parsers, and Response supplies a shared sample.
 */
using System.Linq;
using Google.Protobuf;
using Google.Protobuf.Reflection;
using Xunit;

namespace ZalmeNo.Internal.Proto.Stellar.Tests {

  public class StellarEventsTests {
    private static MessageDescriptor Message(string name) =>
        StellarEventsReflection.Descriptor.FindTypeByName<MessageDescriptor>(name);

    private static PEventInternalResponse Response() => new PEventInternalResponse {
      DeviceId = 7,
      Status = PEventStatus.PQueueCashDeskStatusRejected,
      StatusDescription = "limit",
      Devices = { new PEventDevice { Id = 3, Token = ByteString.CopyFromUtf8("t"), Client = PClient.Unknown } },
    };

    [Fact]
    public void SchemaBindsEveryTypeToItsClass() {
      var file = StellarEventsReflection.Descriptor;
      Assert.Equal("Stellar_events.proto", file.Name);
      Assert.Equal(new[] { "Stellar_common.proto", "Stellar_state.proto" }, file.Dependencies.Select(d => d.Name));
      // MessageTypes holds only top-level messages, so nested types are not part of this count of
      // 50.
      Assert.Equal(50, file.MessageTypes.Count);
      foreach (var message in file.MessageTypes) {
        // Assert.Same requires each class's static Descriptor to be the very same object, not an
        // equal one.
        Assert.Same(message, message.ClrType.GetProperty("Descriptor").GetValue(null));
        foreach (var field in message.Fields.InDeclarationOrder()) {
          // For example, a field whose property is Status must match a constant named
          // StatusFieldNumber.
          Assert.Equal(field.FieldNumber, message.ClrType.GetField(field.PropertyName + "FieldNumber").GetValue(null));
        }
      }
      Assert.Equal(new[] { typeof(PEventStatus), typeof(PEventJackpotType) }, file.EnumTypes.Select(e => e.ClrType));
    }

    [Fact]
    public void EventsGoThroughTheirWireFormAndBack() {
      var request = new PEventInternalRequest {
        DeviceId = 1, Trx = ByteString.CopyFromUtf8("trx"), ClientId = PClient.Unknown,
        Billing = new PEventBilling { Currency = "EUR", Delta = new PBillingCounter() },
        Game = new PEventGame { Bet = 10, Win = -1, Events = { "spin", "stop" }, Cost = long.MaxValue },
        DeviceList = { ByteString.CopyFromUtf8("a"), ByteString.CopyFromUtf8("b") },
      };
      Assert.Equal(request, Message("PEventInternalRequest").Parser.ParseFrom(request.ToByteArray()));
      var response = Response();
      var bytes = response.ToByteArray();
      Assert.Equal(response, Message("PEventInternalResponse").Parser.ParseFrom(bytes));
      // Dropping the last byte leaves the final field incomplete, so parsing must throw rather
      // than return a partial message.
      Assert.Throws<InvalidProtocolBufferException>(() => PEventInternalResponse.Parser.ParseFrom(bytes.Take(bytes.Length - 1).ToArray()));
    }

    [Fact]
    public void FieldsByNameAndJsonUseTheSchemaNames() {
      var response = Response();
      // FindFieldByName takes the schema's field name, lowercase status, not the C# property name.
      Assert.Equal(PEventStatus.PQueueCashDeskStatusRejected, Message("PEventInternalResponse").FindFieldByName("status").Accessor.GetValue(response));
      var json = JsonFormatter.Default.Format(response);
      // The formatter writes enum values by their schema names, not as numbers or C# names.
      Assert.Contains("\"status\": \"P_QUEUE_CASH_DESK_STATUS_REJECTED\"", json);
      Assert.Equal(response, JsonParser.Default.Parse<PEventInternalResponse>(json));

      var account = new PEventConfigurationAccount { PresetName = "p", Services = { [5] = new PConfigurationDeviceService { IsActive = true, Bets = { 1, 2 } } } };
      json = JsonFormatter.Default.Format(account);
      // The map key is an integer in C#, but JSON object keys are strings, hence "5".
      Assert.Contains("\"services\": { \"5\": {", json);
      Assert.Equal(account, JsonParser.Default.Parse<PEventConfigurationAccount>(json));

      // Under the default parser settings, an enum name that the schema lacks throws.
      Assert.Throws<InvalidProtocolBufferException>(() => JsonParser.Default.Parse<PEventInternalResponse>("{ \"status\": \"P_NO_SUCH_STATUS\" }"));
    }
  }
}
