/*
 * Resolves the message named by the first argument, encodes the second argument's JSON to protobuf
 * bytes, and prints the byte count with those bytes decoded back to JSON.
 */
using System;
using Google.Protobuf;
using Google.Protobuf.Reflection;
using ZalmeNo.Internal.Proto.Stellar;

// Usage: dotnet run --project example -- MESSAGE JSON
var descriptor = StellarEventsReflection.Descriptor.FindTypeByName<MessageDescriptor>(args[0]);
if (descriptor == null) {
  Console.Error.WriteLine($"no message {args[0]} in Stellar_events.proto");
  return 1;
}
var bytes = descriptor.Parser.ParseJson(args[1]).ToByteArray();
Console.WriteLine($"{bytes.Length} bytes: {JsonFormatter.Default.Format(descriptor.Parser.ParseFrom(bytes))}");
return 0;
