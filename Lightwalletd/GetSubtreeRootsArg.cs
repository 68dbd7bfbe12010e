/*
 * Defines three protocol-buffer messages: a request with a start index, a ShieldedProtocol value
 * and an entry cap; a record holding a root hash, a completing block's hash and that block's
 * height; and a request with a list of address strings, a start height and an entry cap. Each
 * class works the same way: the public WriteTo and MergeFrom(CodedInputStream) hand off to the
 * protobuf library, which calls back into the explicit IBufferMessage methods that encode or
 * decode each field by its tag. CalculateSize mirrors InternalWriteTo field by field. Fields
 * holding zero or empty are never written, are skipped when merging and add nothing to the hash,
 * so a default value and an absent field are treated alike. Input with tags a class does not
 * recognise is kept in _unknownFields and written back after the known fields.
 */
using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;

namespace Lightwalletd;

/// <summary>
/// The debugger shows the ToString JSON form without surrounding quotes (the nq specifier).
/// </summary>
[global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
internal sealed class GetSubtreeRootsArg : pb::IMessage<GetSubtreeRootsArg>
    , pb::IBufferMessage
{
    /// <summary>
    /// Shared parser whose factory builds an all-default instance; the library then fills it
    /// through InternalMergeFrom, so a parse starts from zero fields.
    /// </summary>
    private static readonly pb::MessageParser<GetSubtreeRootsArg> _parser = new pb::MessageParser<GetSubtreeRootsArg>(() => new GetSubtreeRootsArg());
    /// <summary>
    /// Collects fields read with tags the switch in InternalMergeFrom does not handle. It stays
    /// null until the first such field arrives, so a null check comes before each use below.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<GetSubtreeRootsArg> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Reads position 16 of the message list in the shared LightWalletReflection descriptor, so
      // this index must stay in step with the order of messages there.
      get { return global::Lightwalletd.LightWalletReflection.Descriptor.MessageTypes[16]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public GetSubtreeRootsArg() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public GetSubtreeRootsArg(GetSubtreeRootsArg other) : this() {
      startIndex_ = other.startIndex_;
      shieldedProtocol_ = other.shieldedProtocol_;
      maxEntries_ = other.maxEntries_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public GetSubtreeRootsArg Clone() {
      return new GetSubtreeRootsArg(this);
    }

    /// <summary>Field number for the "start_index" field.</summary>
    public const int StartIndexFieldNumber = 1;
    /// <summary>
    /// A value of 0 is never put on the wire, so a receiver cannot tell an explicit 0 from an
    /// absent field.
    /// </summary>
    private uint startIndex_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public uint StartIndex {
      get { return startIndex_; }
      set {
        startIndex_ = value;
      }
    }

    /// <summary>Field number for the "shielded_protocol" field.</summary>
    public const int ShieldedProtocolFieldNumber = 2;
    /// <summary>
    /// Starts at the enum value 0, which InternalWriteTo treats as absent and does not write.
    /// </summary>
    private global::Lightwalletd.ShieldedProtocol shieldedProtocol_ = 0;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Lightwalletd.ShieldedProtocol ShieldedProtocol {
      get { return shieldedProtocol_; }
      set {
        shieldedProtocol_ = value;
      }
    }

    /// <summary>Field number for the "max_entries" field.</summary>
    public const int MaxEntriesFieldNumber = 3;
    private uint maxEntries_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public uint MaxEntries {
      get { return maxEntries_; }
      set {
        maxEntries_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      // The as cast yields null for any other type, and the typed Equals returns false for null.
      return Equals(other as GetSubtreeRootsArg);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(GetSubtreeRootsArg other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Known fields are compared by value first. Two messages that differ only in unknown fields
      // still compare unequal because of the final check.
      if (StartIndex != other.StartIndex) return false;
      if (ShieldedProtocol != other.ShieldedProtocol) return false;
      if (MaxEntries != other.MaxEntries) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Starts at 1 and XORs in the hash of each non-zero field, matching Equals so equal messages
      // hash alike. A zero field adds nothing, so new GetSubtreeRootsArg() and one with StartIndex
      // set to 0 hash the same.
      int hash = 1;
      if (StartIndex != 0) hash ^= StartIndex.GetHashCode();
      if (ShieldedProtocol != 0) hash ^= ShieldedProtocol.GetHashCode();
      if (MaxEntries != 0) hash ^= MaxEntries.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // The library wraps the stream in a write context and calls InternalWriteTo below.
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Each tag byte is the field number shifted left three bits, ORed with the wire type.
      // StartIndex is field 1 with varint type 0, so 1<<3|0 = 8. ShieldedProtocol gives 16 and
      // MaxEntries gives 24. Fields are written in ascending field-number order.
      if (StartIndex != 0) {
        output.WriteRawTag(8);
        output.WriteUInt32(StartIndex);
      }
      if (ShieldedProtocol != 0) {
        output.WriteRawTag(16);
        // The enum goes on the wire as its underlying int, encoded as a varint.
        output.WriteEnum((int) ShieldedProtocol);
      }
      if (MaxEntries != 0) {
        output.WriteRawTag(24);
        output.WriteUInt32(MaxEntries);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // Mirrors InternalWriteTo: each present field costs a one-byte tag plus its varint. For
      // example, StartIndex 300 needs two varint bytes and adds 3, and MaxEntries 5 adds 2, so a
      // message with only those two fields set measures 5 bytes.
      int size = 0;
      if (StartIndex != 0) {
        size += 1 + pb::CodedOutputStream.ComputeUInt32Size(StartIndex);
      }
      if (ShieldedProtocol != 0) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) ShieldedProtocol);
      }
      if (MaxEntries != 0) {
        size += 1 + pb::CodedOutputStream.ComputeUInt32Size(MaxEntries);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(GetSubtreeRootsArg other) {
      // A null source is ignored rather than raising an error.
      if (other == null) {
        return;
      }
      // Only non-zero values overwrite. Merging a message whose field is 0 leaves this field
      // unchanged, so MergeFrom can never reset a field to its default.
      if (other.StartIndex != 0) {
        StartIndex = other.StartIndex;
      }
      if (other.ShieldedProtocol != 0) {
        ShieldedProtocol = other.ShieldedProtocol;
      }
      if (other.MaxEntries != 0) {
        MaxEntries = other.MaxEntries;
      }
      // The other message's unknown fields are added to this one's set, and the set is created if
      // it is still null.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // The library wraps the stream in a parse context and calls InternalMergeFrom below.
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input or of the current message's length limit, which
      // ends the loop. Values read overwrite what the instance already holds, so a field that
      // appears twice in the input ends with its last value.
      while ((tag = input.ReadTag()) != 0) {
        // The low three bits of a tag are the wire type. Type 4 marks the end of a group, so
        // parsing stops here and leaves that tag to the enclosing reader.
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
          default:
            // Any other tag lands here, including a known field number sent with a different wire
            // type. For example, field 1 as length-delimited arrives as tag 10 and is kept as
            // unknown data rather than read into StartIndex.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
            StartIndex = input.ReadUInt32();
            break;
          }
          case 16: {
            // Casting an int to a C# enum accepts any number, so a value with no named
            // ShieldedProtocol member is stored as is and written back unchanged.
            ShieldedProtocol = (global::Lightwalletd.ShieldedProtocol) input.ReadEnum();
            break;
          }
          case 24: {
            MaxEntries = input.ReadUInt32();
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// Its field numbers start at 2, so none of its tags uses field 1.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
  internal sealed class SubtreeRoot : pb::IMessage<SubtreeRoot>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Same parser pattern as above: each parse starts from a fresh instance with empty byte fields
    /// and height 0.
    /// </summary>
    private static readonly pb::MessageParser<SubtreeRoot> _parser = new pb::MessageParser<SubtreeRoot>(() => new SubtreeRoot());
    private pb::UnknownFieldSet _unknownFields;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<SubtreeRoot> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Reads position 17 of the shared descriptor's message list.
      get { return global::Lightwalletd.LightWalletReflection.Descriptor.MessageTypes[17]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public SubtreeRoot() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public SubtreeRoot(SubtreeRoot other) : this() {
      // ByteString is immutable, so sharing the same instances between the copy and the source is
      // enough to keep the two independent.
      rootHash_ = other.rootHash_;
      completingBlockHash_ = other.completingBlockHash_;
      completingBlockHeight_ = other.completingBlockHeight_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public SubtreeRoot Clone() {
      return new SubtreeRoot(this);
    }

    /// <summary>Field number for the "root_hash" field.</summary>
    public const int RootHashFieldNumber = 2;
    /// <summary>
    /// Starts as ByteString.Empty rather than null, and the setter refuses null, so code below can
    /// always read Length without a null check.
    /// </summary>
    private pb::ByteString rootHash_ = pb::ByteString.Empty;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pb::ByteString RootHash {
      get { return rootHash_; }
      set {
        // CheckNotNull throws ArgumentNullException for a null value. To clear the field, assign
        // ByteString.Empty instead.
        rootHash_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "completing_block_hash" field.</summary>
    public const int CompletingBlockHashFieldNumber = 3;
    private pb::ByteString completingBlockHash_ = pb::ByteString.Empty;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pb::ByteString CompletingBlockHash {
      get { return completingBlockHash_; }
      set {
        completingBlockHash_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "completing_block_height" field.</summary>
    public const int CompletingBlockHeightFieldNumber = 4;
    /// <summary>
    /// Field 4, written as an unsigned varint that takes one to ten bytes depending on the value.
    /// </summary>
    private ulong completingBlockHeight_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ulong CompletingBlockHeight {
      get { return completingBlockHeight_; }
      set {
        completingBlockHeight_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as SubtreeRoot);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(SubtreeRoot other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // The ByteString != operator compares contents byte by byte, not references, so two
      // separately read copies of the same hash count as equal.
      if (RootHash != other.RootHash) return false;
      if (CompletingBlockHash != other.CompletingBlockHash) return false;
      if (CompletingBlockHeight != other.CompletingBlockHeight) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      // Empty byte strings and a zero height are left out, matching the rule that InternalWriteTo
      // does not write them.
      if (RootHash.Length != 0) hash ^= RootHash.GetHashCode();
      if (CompletingBlockHash.Length != 0) hash ^= CompletingBlockHash.GetHashCode();
      if (CompletingBlockHeight != 0UL) hash ^= CompletingBlockHeight.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // The byte fields use wire type 2 (length-delimited): field 2 gives 2<<3|2 = 18 and field 3
      // gives 26. Each is written as the tag, a varint length, then the raw bytes. The height is
      // field 4 as a varint, giving tag 32.
      if (RootHash.Length != 0) {
        output.WriteRawTag(18);
        output.WriteBytes(RootHash);
      }
      if (CompletingBlockHash.Length != 0) {
        output.WriteRawTag(26);
        output.WriteBytes(CompletingBlockHash);
      }
      if (CompletingBlockHeight != 0UL) {
        output.WriteRawTag(32);
        output.WriteUInt64(CompletingBlockHeight);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (RootHash.Length != 0) {
        // ComputeBytesSize counts the length prefix plus the bytes. A 32-byte RootHash therefore
        // adds 1 tag byte, 1 length byte and 32 data bytes, or 34 in total.
        size += 1 + pb::CodedOutputStream.ComputeBytesSize(RootHash);
      }
      if (CompletingBlockHash.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeBytesSize(CompletingBlockHash);
      }
      if (CompletingBlockHeight != 0UL) {
        size += 1 + pb::CodedOutputStream.ComputeUInt64Size(CompletingBlockHeight);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(SubtreeRoot other) {
      if (other == null) {
        return;
      }
      // An empty hash in the source does not overwrite, so a merge cannot clear a hash that is
      // already set.
      if (other.RootHash.Length != 0) {
        RootHash = other.RootHash;
      }
      if (other.CompletingBlockHash.Length != 0) {
        CompletingBlockHash = other.CompletingBlockHash;
      }
      if (other.CompletingBlockHeight != 0UL) {
        CompletingBlockHeight = other.CompletingBlockHeight;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 18: {
            // ReadBytes reads the length prefix and then that many bytes into a new ByteString,
            // which the setter accepts because it is never null.
            RootHash = input.ReadBytes();
            break;
          }
          case 26: {
            CompletingBlockHash = input.ReadBytes();
            break;
          }
          case 32: {
            // A later occurrence of tag 32 replaces the height read earlier.
            CompletingBlockHeight = input.ReadUInt64();
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// Unlike the other two messages, field 1 here is a repeated string list, which is encoded and
  /// merged differently from the scalar fields.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
  internal sealed class GetAddressUtxosArg : pb::IMessage<GetAddressUtxosArg>
      , pb::IBufferMessage
  {
    private static readonly pb::MessageParser<GetAddressUtxosArg> _parser = new pb::MessageParser<GetAddressUtxosArg>(() => new GetAddressUtxosArg());
    private pb::UnknownFieldSet _unknownFields;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<GetAddressUtxosArg> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Reads position 18 of the shared descriptor's message list.
      get { return global::Lightwalletd.LightWalletReflection.Descriptor.MessageTypes[18]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public GetAddressUtxosArg() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public GetAddressUtxosArg(GetAddressUtxosArg other) : this() {
      // The list itself is cloned, so adding to or removing from one message's Addresses leaves
      // the other unchanged. The strings can be shared because strings are immutable.
      addresses_ = other.addresses_.Clone();
      startHeight_ = other.startHeight_;
      maxEntries_ = other.maxEntries_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public GetAddressUtxosArg Clone() {
      return new GetAddressUtxosArg(this);
    }

    /// <summary>Field number for the "addresses" field.</summary>
    public const int AddressesFieldNumber = 1;
    /// <summary>
    /// Codec built for tag 10 (field 1, wire type 2). It is used both to write and to read each
    /// address as a length-prefixed UTF-8 string.
    /// </summary>
    private static readonly pb::FieldCodec<string> _repeated_addresses_codec
        = pb::FieldCodec.ForString(10);
    /// <summary>
    /// The field is readonly and the property has no setter. Callers change the contents through
    /// Add, Clear and similar list methods, and the list is always present, even when empty.
    /// </summary>
    private readonly pbc::RepeatedField<string> addresses_ = new pbc::RepeatedField<string>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<string> Addresses {
      get { return addresses_; }
    }

    /// <summary>Field number for the "start_height" field.</summary>
    public const int StartHeightFieldNumber = 2;
    private ulong startHeight_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ulong StartHeight {
      get { return startHeight_; }
      set {
        startHeight_ = value;
      }
    }

    /// <summary>Field number for the "max_entries" field.</summary>
    public const int MaxEntriesFieldNumber = 3;
    private uint maxEntries_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public uint MaxEntries {
      get { return maxEntries_; }
      set {
        maxEntries_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as GetAddressUtxosArg);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(GetAddressUtxosArg other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // RepeatedField equality compares count and elements in order, so the same addresses in a
      // different order make the messages unequal.
      if(!addresses_.Equals(other.addresses_)) return false;
      if (StartHeight != other.StartHeight) return false;
      if (MaxEntries != other.MaxEntries) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      // The list's hash is always mixed in, even when the list is empty, unlike the scalar fields,
      // which are skipped at zero.
      hash ^= addresses_.GetHashCode();
      if (StartHeight != 0UL) hash ^= StartHeight.GetHashCode();
      if (MaxEntries != 0) hash ^= MaxEntries.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Writes one tag-10 entry per address in list order, and nothing at all for an empty list.
      // It comes first so fields stay in ascending number order.
      addresses_.WriteTo(ref output, _repeated_addresses_codec);
      if (StartHeight != 0UL) {
        // StartHeight is field 2 with varint type, giving tag 16. As a ulong it can take up to ten
        // bytes.
        output.WriteRawTag(16);
        output.WriteUInt64(StartHeight);
      }
      if (MaxEntries != 0) {
        output.WriteRawTag(24);
        output.WriteUInt32(MaxEntries);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      // Adds, for each address, one tag byte plus a length varint plus its UTF-8 bytes. For
      // example, two 35-character ASCII addresses give 2 × (1 + 1 + 35) = 74.
      size += addresses_.CalculateSize(_repeated_addresses_codec);
      if (StartHeight != 0UL) {
        size += 1 + pb::CodedOutputStream.ComputeUInt64Size(StartHeight);
      }
      if (MaxEntries != 0) {
        size += 1 + pb::CodedOutputStream.ComputeUInt32Size(MaxEntries);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(GetAddressUtxosArg other) {
      if (other == null) {
        return;
      }
      // Addresses are appended, not replaced: merging a message holding ["a"] into one holding
      // ["b"] gives ["b", "a"], whereas StartHeight and MaxEntries are overwritten when non-zero.
      addresses_.Add(other.addresses_);
      if (other.StartHeight != 0UL) {
        StartHeight = other.StartHeight;
      }
      if (other.MaxEntries != 0) {
        MaxEntries = other.MaxEntries;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // Same loop as in the other messages. The two scalar fields keep their last value, while
      // every tag-10 entry adds to the list.
      while ((tag = input.ReadTag()) != 0) {
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // AddEntriesFrom appends one address for each tag-10 occurrence, so addresses
            // accumulate in input order instead of the last one winning.
            addresses_.AddEntriesFrom(ref input, _repeated_addresses_codec);
            break;
          }
          case 16: {
            // The height is read as a 64-bit unsigned varint, and a later tag 16 replaces any
            // earlier value.
            StartHeight = input.ReadUInt64();
            break;
          }
          case 24: {
            MaxEntries = input.ReadUInt32();
            break;
          }
        }
      }
    }

  }
