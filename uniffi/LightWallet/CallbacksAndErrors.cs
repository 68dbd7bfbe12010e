/*
 * Connects Rust callers to C# callback objects and carries LightWalletException values across that
 * boundary. Each ForeignCallback holder exposes a static delegate that takes a handle, a method
 * index and a serialized argument buffer. It lifts the handle to a callback object, decodes the
 * arguments from a BigEndianStream, calls the matching interface method and answers with a
 * UniffiCallbackResponseCode value. FfiConverterTypeLightWalletException maps each exception
 * variant to an integer tag followed by its fields, and its Read, AllocationSize and Write must
 * use the same tags and field order.
 */
namespace uniffi.LightWallet;

using System;
using System.Runtime.InteropServices;

// The ForeignCallback is used to handle calls from Rust into C#
// for each method of a callback interface.
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate int ForeignCallback(ulong handle, uint method, IntPtr argsData, int argsLength, ref RustBuffer outBuf);

// The ForeignCallbackTypeCancellationSource is a static invocation holder for the
// CancellationSource callback interface.
internal class ForeignCallbackTypeCancellationSource {
    /// <summary>
    /// Dispatches on method: 0 drops the handle, 1 calls SetCancellationId, and any other index
    /// reports UNEXPECTED_ERROR. outBuf carries either the result buffer or an error message.
    /// </summary>
    static int INSTANCE_FUNC(ulong handle, uint method, IntPtr argsData, int argsLength, ref RustBuffer outBuf) {
        // The handle is lifted before the switch, so the Drop and unknown-method paths also do
        // this lookup; the ! only suppresses the nullable warning and performs no check.
        var cb = FfiConverterTypeCancellationSource.INSTANCE.Lift(handle)!;
        switch (method) {
            // method 0 (index 0) is always the callback `Drop` method
            case 0: {
                // Releases the handle through the converter; no arguments are read and outBuf is
                // left untouched.
                FfiConverterTypeCancellationSource.INSTANCE.Drop(handle);
                return UniffiCallbackResponseCode.SUCCESS;
            }

            // This is a callback invocation for the SetCancellationId method
            case 1: {
                try {
                    // The argsLength bytes at argsData are wrapped as a stream and decoded by the
                    // Invoke helper; on success outBuf receives the empty buffer that the helper
                    // returns.
                    outBuf = InvokeSetCancellationId(cb, RustBuffer.MemoryStream(argsData, argsLength));
                    return UniffiCallbackResponseCode.SUCCESS;
                } catch (Exception ex) {
                    try {
                        // Serializes the exception message into outBuf; if that itself throws, the
                        // inner exception is swallowed and outBuf keeps its prior value, but
                        // UNEXPECTED_ERROR is still returned.
                        outBuf = FfiConverterString.INSTANCE.Lower(ex.Message);
                    } catch {
                    }
                    return UniffiCallbackResponseCode.UNEXPECTED_ERROR;
                }
            }

            // Method indices this interface does not define get UNEXPECTED_ERROR, with outBuf
            // unchanged.
            default: return UniffiCallbackResponseCode.UNEXPECTED_ERROR;
        }
    }

    /// <summary>
    /// Reads exactly one 32-bit unsigned value as the cancellation id; the method returns nothing,
    /// so an empty RustBuffer is sent back.
    /// </summary>
    private static RustBuffer InvokeSetCancellationId(CancellationSource callback, BigEndianStream stream) {
        callback.SetCancellationId(FfiConverterUInt32.INSTANCE.Read(stream));
        return new();
    }
    /// <summary>
    /// The static readonly field keeps a single delegate instance reachable for the program's
    /// lifetime instead of creating a new one at each use.
    /// </summary>
    public static readonly ForeignCallback INSTANCE = INSTANCE_FUNC;
}


// The ForeignCallbackTypeSyncUpdate is a static invocation holder for the
// SyncUpdate callback interface.
internal class ForeignCallbackTypeSyncUpdate {
    /// <summary>
    /// Follows the same protocol as the CancellationSource dispatcher, with two interface methods:
    /// 1 for UpdateStatus and 2 for ReportTransactions.
    /// </summary>
    static int INSTANCE_FUNC(ulong handle, uint method, IntPtr argsData, int argsLength, ref RustBuffer outBuf) {
        var cb = FfiConverterTypeSyncUpdate.INSTANCE.Lift(handle)!;
        switch (method) {
            // method 0 (index 0) is always the callback `Drop` method
            case 0: {
                FfiConverterTypeSyncUpdate.INSTANCE.Drop(handle);
                return UniffiCallbackResponseCode.SUCCESS;
            }

            // This is a callback invocation for the UpdateStatus method
            case 1: {
                try {
                    outBuf = InvokeUpdateStatus(cb, RustBuffer.MemoryStream(argsData, argsLength));
                    return UniffiCallbackResponseCode.SUCCESS;
                } catch (Exception ex) {
                    try {
                        outBuf = FfiConverterString.INSTANCE.Lower(ex.Message);
                    } catch {
                    }
                    return UniffiCallbackResponseCode.UNEXPECTED_ERROR;
                }
            }

            // This is a callback invocation for the ReportTransactions method
            case 2: {
                try {
                    outBuf = InvokeReportTransactions(cb, RustBuffer.MemoryStream(argsData, argsLength));
                    return UniffiCallbackResponseCode.SUCCESS;
                } catch (Exception ex) {
                    try {
                        outBuf = FfiConverterString.INSTANCE.Lower(ex.Message);
                    } catch {
                    }
                    return UniffiCallbackResponseCode.UNEXPECTED_ERROR;
                }
            }

            default: return UniffiCallbackResponseCode.UNEXPECTED_ERROR;
        }
    }

    private static RustBuffer InvokeUpdateStatus(SyncUpdate callback, BigEndianStream stream) {
        // Decodes a single SyncUpdateData record from the argument stream.
        callback.UpdateStatus(FfiConverterTypeSyncUpdateData.INSTANCE.Read(stream));
        return new();
    }
    private static RustBuffer InvokeReportTransactions(SyncUpdate callback, BigEndianStream stream) {
        // Decodes a sequence of Transaction records and passes it to the callback in one call.
        callback.ReportTransactions(FfiConverterSequenceTypeTransaction.INSTANCE.Read(stream));
        return new();
    }
    public static readonly ForeignCallback INSTANCE = INSTANCE_FUNC;
}

/// <summary>
/// Serializes LightWalletException variants as a 4-byte int tag followed by the variant's fields,
/// from 1 for InvalidArgument to 7 for Other.
/// </summary>
internal class FfiConverterTypeLightWalletException : FfiConverterRustBuffer<LightWalletException>, CallStatusErrorHandler<LightWalletException> {
    public static FfiConverterTypeLightWalletException INSTANCE = new FfiConverterTypeLightWalletException();

    public override LightWalletException Read(BigEndianStream stream) {
        var value = stream.ReadInt();
        switch (value) {
            case 1:
                return new LightWalletException.InvalidArgument(FfiConverterString.INSTANCE.Read(stream));
            case 2:
                return new LightWalletException.InvalidUri();
            case 3:
                return new LightWalletException.SqliteClientException(FfiConverterString.INSTANCE.Read(stream));
            case 4:
                return new LightWalletException.Canceled();
            case 5:
                return new LightWalletException.SyncFirst();
            case 6:
                // C# evaluates arguments left to right, so required is read before available,
                // which matches the order in which Write emits them.
                return new LightWalletException.InsufficientFunds(FfiConverterUInt64.INSTANCE.Read(stream), FfiConverterUInt64.INSTANCE.Read(stream));
            case 7:
                return new LightWalletException.Other(FfiConverterString.INSTANCE.Read(stream));
            default:
                // A tag outside 1 to 7 means the buffer does not match this converter, so decoding
                // stops with an InternalException.
                throw new InternalException(String.Format("invalid error value '{0}' in FfiConverterTypeLightWalletException.Read()", value));
        }
    }

    /// <summary>
    /// The size is the 4-byte tag plus the size of each field, so the field-less variants
    /// InvalidUri, Canceled and SyncFirst need exactly 4 bytes.
    /// </summary>
    public override int AllocationSize(LightWalletException value) {
        switch (value) {
            case LightWalletException.InvalidArgument variant_value:
                return 4 + FfiConverterString.INSTANCE.AllocationSize(variant_value.message);
            case LightWalletException.InvalidUri:
                return 4;
            case LightWalletException.SqliteClientException variant_value:
                return 4 + FfiConverterString.INSTANCE.AllocationSize(variant_value.message);
            case LightWalletException.Canceled:
                return 4;
            case LightWalletException.SyncFirst:
                return 4;
            case LightWalletException.InsufficientFunds variant_value:
                return 4
                    + FfiConverterUInt64.INSTANCE.AllocationSize(variant_value.required)
                    + FfiConverterUInt64.INSTANCE.AllocationSize(variant_value.available);
            case LightWalletException.Other variant_value:
                return 4 + FfiConverterString.INSTANCE.AllocationSize(variant_value.message);
            default:
                throw new InternalException(String.Format("invalid error value '{0}' in FfiConverterTypeLightWalletException.AllocationSize()", value));
        }
    }

    /// <summary>
    /// The tags written here must match the cases in Read, and fields must be written in the order
    /// Read consumes them.
    /// </summary>
    public override void Write(LightWalletException value, BigEndianStream stream) {
        switch (value) {
            case LightWalletException.InvalidArgument variant_value:
                stream.WriteInt(1);
                FfiConverterString.INSTANCE.Write(variant_value.message, stream);
                break;
            case LightWalletException.InvalidUri:
                stream.WriteInt(2);
                break;
            case LightWalletException.SqliteClientException variant_value:
                stream.WriteInt(3);
                FfiConverterString.INSTANCE.Write(variant_value.message, stream);
                break;
            case LightWalletException.Canceled:
                stream.WriteInt(4);
                break;
            case LightWalletException.SyncFirst:
                stream.WriteInt(5);
                break;
            case LightWalletException.InsufficientFunds variant_value:
                stream.WriteInt(6);
                FfiConverterUInt64.INSTANCE.Write(variant_value.required, stream);
                FfiConverterUInt64.INSTANCE.Write(variant_value.available, stream);
                break;
            case LightWalletException.Other variant_value:
                stream.WriteInt(7);
                FfiConverterString.INSTANCE.Write(variant_value.message, stream);
                break;
            default:
                // Reached for null or for any LightWalletException subclass not listed above.
                throw new InternalException(String.Format("invalid error value '{0}' in FfiConverterTypeLightWalletException.Write()", value));
        }
    }
}
