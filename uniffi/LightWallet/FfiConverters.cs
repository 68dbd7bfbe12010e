/*
 * Converts values between C# types and a length-aware byte layout: strings, timestamps and several
 * records. Each converter pairs Read and Write over a BigEndianStream, and AllocationSize returns
 * the byte count Write emits for the same value. Record converters delegate each field to another
 * converter's shared INSTANCE, in one fixed field order that Read, Write and AllocationSize all
 * follow. If that order differs between sides, every later field is misread. FfiConverterString
 * alone also has Lift and Lower, which move a whole RustBuffer instead of a length-prefixed slice.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace uniffi.LightWallet;

using System;

class FfiConverterString: FfiConverter<System.String, RustBuffer> {
    /// <summary>
    /// Decodes the entire buffer as UTF-8, with no length prefix, since value.len already gives the
    /// size. The finally frees the buffer even when reading or decoding throws, so the caller must
    /// not touch value afterwards. Convert.ToInt32 throws if len does not fit in an int.
    /// </summary>
    public override System.String Lift(RustBuffer value) {
        try {
            var buf = value.AsStream().ReadBytes(System.Convert.ToInt32(value.len));
            return System.Text.Encoding.UTF8.GetString(buf);
        } finally {
            RustBuffer.Free(value);
        }
    }

    /// <summary>
    /// Length-prefixed form used inside records: an int byte count, then that many UTF-8 bytes. For
    /// example, "héllo" is stored as 6 followed by 6 bytes, because é takes two bytes.
    /// </summary>
    public override System.String Read(BigEndianStream stream) {
        var length = stream.ReadInt();
        var result = System.Text.Encoding.UTF8.GetString(stream.ReadBytes(length));
        return result;
    }

    /// <summary>
    /// Unlike Write, this emits no length prefix; the allocated buffer holds only the raw UTF-8
    /// bytes, which is the form Lift expects back.
    /// </summary>
    public override RustBuffer Lower(System.String value) {
        var utf8Bytes = System.Text.Encoding.UTF8.GetBytes(value);
        var buf = RustBuffer.Alloc(utf8Bytes.Length);
        buf.AsWriteableStream().WriteBytes(utf8Bytes);
        return buf;
    }

    /// <summary>
    /// Counts UTF-8 bytes, not characters, plus the 4-byte prefix that Write adds: "héllo" gives 4
    /// + 6 = 10.
    /// </summary>
    public override int AllocationSize(System.String value)
    {
        int sizeForLength = 4;
        var netByteCount = System.Text.Encoding.UTF8.GetByteCount(value);

        return sizeForLength + netByteCount;
    }

    /// <summary>
    /// The length written is the encoded byte count, matching what Read passes to ReadBytes. A null
    /// value makes Encoding.GetBytes throw; an empty string writes just a zero length.
    /// </summary>
    public override void Write(System.String value, BigEndianStream stream) {
        var utf8Bytes = System.Text.Encoding.UTF8.GetBytes(value);
        stream.WriteInt(utf8Bytes.Length);
        stream.WriteBytes(utf8Bytes);
    }
    
    public static FfiConverterString INSTANCE = new FfiConverterString();
}

/// <summary>
/// Wire form is a signed 64-bit second count from the Unix epoch, then an unsigned 32-bit
/// nanosecond part. That is 12 bytes, the figure AllocationSize returns.
/// </summary>
class FfiConverterTimestamp: FfiConverterRustBuffer<System.DateTime> {
    public override System.DateTime Read(BigEndianStream stream) {
        var seconds = stream.ReadLong();
        var nanoseconds = stream.ReadUInt();

        // The nanosecond part is a magnitude, so it takes the sign of the seconds. For seconds =
        // -1 and 500,000,000 ns: ticks = -10,000,000 plus (5,000,000 × -1), giving -15,000,000
        // ticks, or 1.5 s before the epoch.
        var degree = 1;
        if (seconds < 0) {
            degree = -1;
        }
        var ticks = seconds * TimeSpan.TicksPerSecond;
        // Integer division drops precision below one 100 ns tick, so 123 ns becomes 1 tick.
        var ticksBelowSecondGranularity = (nanoseconds / NanosecondsPerTick) * degree;
        ticks += (long)ticksBelowSecondGranularity;

        // AddTicks throws ArgumentOutOfRangeException when the result falls outside the DateTime
        // range.
        return UnixEpoch.AddTicks(ticks);
    }

    public override int AllocationSize(System.DateTime value)
    {
        return 12;
    }

    /// <summary>
    /// DateTime.Subtract ignores Kind, so a Local or Unspecified value is measured as if its clock
    /// reading were UTC.
    /// </summary>
    public override void Write(System.DateTime value, BigEndianStream stream) {
        var diff = value.Subtract(UnixEpoch);
        var totalTicks = diff.Ticks;
        var degree = 1;
        // Negative spans are negated so that both parts come from the magnitude, and only the
        // seconds regain the sign, mirroring Read. For example, 1.5 s before the epoch gives a
        // diff of 15,000,000 ticks, written as seconds -1 and nanoseconds 500,000,000.
        if (totalTicks < 0) {
            diff = diff.Negate();
            degree = -1;
        }
        stream.WriteLong(diff.Ticks / TimeSpan.TicksPerSecond * degree);
        // The remainder is below 10,000,000 ticks, so times 100 stays under 1,000,000,000 and fits
        // a uint.
        stream.WriteUInt(Convert.ToUInt32((diff.Ticks % TimeSpan.TicksPerSecond) * NanosecondsPerTick));
    }

    /// <summary>
    /// Kind is Utc, but only the tick value matters for the subtraction and AddTicks above.
    /// </summary>
    private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    //In nanoseconds, so 100 ns.
    private const uint NanosecondsPerTick = 100;
    
    public static FfiConverterTimestamp INSTANCE = new FfiConverterTimestamp();
}





/// <summary>
/// Information about a known Account
/// </summary>
record AccountInfo(
    /// <summary>
    /// A unique identifier
    /// </summary>
    byte[] @id, 
    /// <summary>
    /// The unified viewing key (may be encoded for transparent only wallets)
    /// </summary>
    string? @uvk, 
    /// <summary>
    /// The birthday height of the account
    /// </summary>
    BirthdayHeights @birthdayHeights
) {
}

/// <summary>
/// Field order is id, uvk, birthdayHeights, and all three methods must keep it.
/// </summary>
class FfiConverterTypeAccountInfo: FfiConverterRustBuffer<AccountInfo> {
    public override AccountInfo Read(BigEndianStream stream) {
        // C# evaluates constructor arguments left to right, which is what makes the stream reads
        // happen in field order.
        return new AccountInfo(
            FfiConverterByteArray.INSTANCE.Read(stream),
            FfiConverterOptionalString.INSTANCE.Read(stream),
            FfiConverterTypeBirthdayHeights.INSTANCE.Read(stream)
        );
    }

    /// <summary>
    /// The total is the sum of each field converter's own size, so it depends on the actual id
    /// length, whether uvk is null, and which heights are set.
    /// </summary>
    public override int AllocationSize(AccountInfo value)
    {
        return 
            FfiConverterByteArray.INSTANCE.AllocationSize(value.id) +
            FfiConverterOptionalString.INSTANCE.AllocationSize(value.uvk) +
            FfiConverterTypeBirthdayHeights.INSTANCE.AllocationSize(value.birthdayHeights);
    }

    public override void Write(AccountInfo value, BigEndianStream stream) {
        FfiConverterByteArray.INSTANCE.Write(value.id, stream);
        FfiConverterOptionalString.INSTANCE.Write(value.uvk, stream);
        FfiConverterTypeBirthdayHeights.INSTANCE.Write(value.birthdayHeights, stream);
    }

    public static FfiConverterTypeAccountInfo INSTANCE = new FfiConverterTypeAccountInfo();
}

/// <summary>
/// Birthday heights (original, effective, and rebirth)
/// The original birthday height is the block height of the first block at which the account has been scanned
/// The rebirth block height is when the account had a restore operation applied to it
/// </summary>
record BirthdayHeights(
    uint @originalBirthdayHeight, 
    uint? @birthdayHeight, 
    uint? @rebirthHeight
) {
}

/// <summary>
/// One required height is followed by two optional ones, encoded in the order original, birthday,
/// rebirth.
/// </summary>
class FfiConverterTypeBirthdayHeights: FfiConverterRustBuffer<BirthdayHeights> {
    public override BirthdayHeights Read(BigEndianStream stream) {
        return new BirthdayHeights(
            FfiConverterUInt32.INSTANCE.Read(stream),
            FfiConverterOptionalUInt32.INSTANCE.Read(stream),
            FfiConverterOptionalUInt32.INSTANCE.Read(stream)
        );
    }

    public override int AllocationSize(BirthdayHeights value)
    {
        return 
            FfiConverterUInt32.INSTANCE.AllocationSize(value.originalBirthdayHeight) +
            FfiConverterOptionalUInt32.INSTANCE.AllocationSize(value.birthdayHeight) +
            FfiConverterOptionalUInt32.INSTANCE.AllocationSize(value.rebirthHeight);
    }

    public override void Write(BirthdayHeights value, BigEndianStream stream) {
        FfiConverterUInt32.INSTANCE.Write(value.originalBirthdayHeight, stream);
        FfiConverterOptionalUInt32.INSTANCE.Write(value.birthdayHeight, stream);
        FfiConverterOptionalUInt32.INSTANCE.Write(value.rebirthHeight, stream);
    }

    public static FfiConverterTypeBirthdayHeights INSTANCE = new FfiConverterTypeBirthdayHeights();
}

/// <summary>
/// Information required to instantiate a wallet (data.db)
/// </summary>
record DbInit(
    /// <summary>
    /// The data file to pass
    /// </summary>
    string @dataFile, 
    /// <summary>
    /// The network type (Main or Test)
    /// </summary>
    ChainType @network
) {
}

/// <summary>
/// The data file path is encoded as a length-prefixed string, then the chain type through its own
/// converter.
/// </summary>
class FfiConverterTypeDbInit: FfiConverterRustBuffer<DbInit> {
    public override DbInit Read(BigEndianStream stream) {
        return new DbInit(
            FfiConverterString.INSTANCE.Read(stream),
            FfiConverterTypeChainType.INSTANCE.Read(stream)
        );
    }

    public override int AllocationSize(DbInit value)
    {
        return 
            FfiConverterString.INSTANCE.AllocationSize(value.dataFile) +
            FfiConverterTypeChainType.INSTANCE.AllocationSize(value.network);
    }

    public override void Write(DbInit value, BigEndianStream stream) {
        FfiConverterString.INSTANCE.Write(value.dataFile, stream);
        FfiConverterTypeChainType.INSTANCE.Write(value.network, stream);
    }

    public static FfiConverterTypeDbInit INSTANCE = new FfiConverterTypeDbInit();
}

/// <summary>
/// Low-level details about a send
/// </summary>
record SendDetails(
    ulong @fee
) {
}

/// <summary>
/// With a single field, this record's encoding is exactly the UInt64 converter's encoding of fee.
/// </summary>
class FfiConverterTypeSendDetails: FfiConverterRustBuffer<SendDetails> {
    public override SendDetails Read(BigEndianStream stream) {
        return new SendDetails(
            FfiConverterUInt64.INSTANCE.Read(stream)
        );
    }

    public override int AllocationSize(SendDetails value)
    {
        return 
            FfiConverterUInt64.INSTANCE.AllocationSize(value.fee);
    }

    public override void Write(SendDetails value, BigEndianStream stream) {
        FfiConverterUInt64.INSTANCE.Write(value.fee, stream);
    }

    public static FfiConverterTypeSendDetails INSTANCE = new FfiConverterTypeSendDetails();
}

/// <summary>
/// The result of sending a transaction
/// </summary>
record SendTransactionResult(
    /// <summary>
    /// A 32 byte TXID
    /// </summary>
    byte[] @txid
) {
}

/// <summary>
/// txid goes through the byte-array converter as given, so the record's size is whatever that
/// converter produces for the array's actual length.
/// </summary>
class FfiConverterTypeSendTransactionResult: FfiConverterRustBuffer<SendTransactionResult> {
    public override SendTransactionResult Read(BigEndianStream stream) {
        return new SendTransactionResult(
            FfiConverterByteArray.INSTANCE.Read(stream)
        );
    }

    public override int AllocationSize(SendTransactionResult value)
    {
        return 
            FfiConverterByteArray.INSTANCE.AllocationSize(value.txid);
    }

    public override void Write(SendTransactionResult value, BigEndianStream stream) {
        FfiConverterByteArray.INSTANCE.Write(value.txid, stream);
    }

    public static FfiConverterTypeSendTransactionResult INSTANCE = new FfiConverterTypeSendTransactionResult();
}

/// <summary>
/// A record holding sync update data used in the synchronizer protocol
/// </summary>
record SyncUpdateData(
    /// <summary>
    /// If there is a previous sync run, this is the last fully scanned block
    /// </summary>
    uint? @lastFullyScannedBlock, 
    /// <summary>
    /// The current tip height as known by the LightWalletService
    /// </summary>
    uint @tipHeight, 
    /// <summary>
    /// Synchronizer recovery loop counter
    /// </summary>
    ulong @currentStep, 
    /// <summary>
    /// Total Synchronizer recovery loop steps
    /// </summary>
    ulong @totalSteps, 
    /// <summary>
    /// Most recent error or empty string
    /// </summary>
    string @lastError
) {
}

/// <summary>
/// The five fields go in declaration order: optional last scanned block, tip height, current step,
/// total steps and last error.
/// </summary>
class FfiConverterTypeSyncUpdateData: FfiConverterRustBuffer<SyncUpdateData> {
    public override SyncUpdateData Read(BigEndianStream stream) {
        return new SyncUpdateData(
            FfiConverterOptionalUInt32.INSTANCE.Read(stream),
            FfiConverterUInt32.INSTANCE.Read(stream),
            FfiConverterUInt64.INSTANCE.Read(stream),
            FfiConverterUInt64.INSTANCE.Read(stream),
            FfiConverterString.INSTANCE.Read(stream)
        );
    }

    public override int AllocationSize(SyncUpdateData value)
    {
        return 
            FfiConverterOptionalUInt32.INSTANCE.AllocationSize(value.lastFullyScannedBlock) +
            FfiConverterUInt32.INSTANCE.AllocationSize(value.tipHeight) +
            FfiConverterUInt64.INSTANCE.AllocationSize(value.currentStep) +
            FfiConverterUInt64.INSTANCE.AllocationSize(value.totalSteps) +
            FfiConverterString.INSTANCE.AllocationSize(value.lastError);
    }

    public override void Write(SyncUpdateData value, BigEndianStream stream) {
        FfiConverterOptionalUInt32.INSTANCE.Write(value.lastFullyScannedBlock, stream);
        FfiConverterUInt32.INSTANCE.Write(value.tipHeight, stream);
        FfiConverterUInt64.INSTANCE.Write(value.currentStep, stream);
        FfiConverterUInt64.INSTANCE.Write(value.totalSteps, stream);
        // lastError uses the length-prefixed string form, so an empty string costs only the 4-byte
        // prefix, while null makes the UTF-8 encoding throw.
        FfiConverterString.INSTANCE.Write(value.lastError, stream);
    }

    public static FfiConverterTypeSyncUpdateData INSTANCE = new FfiConverterTypeSyncUpdateData();
}
