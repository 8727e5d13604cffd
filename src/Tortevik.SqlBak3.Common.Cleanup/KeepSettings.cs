/*
 * Checks and stores how long and how many items to keep; a missing duration becomes zero and a
 * missing amount becomes one.
 */
using System;
using JetBrains.Annotations;

namespace Tortevik.SqlBak3.Common.Cleanup;

[PublicAPI]
public sealed class KeepSettings {
    public KeepSettings(TimeSpan? duration = null, int? amount = null) {
        if (duration < TimeSpan.Zero) {
            throw new ArgumentException("Value cannot be negative.", nameof(duration));
        }
        
        // The pattern skips null, so an amount of 0 or -3 throws while null reaches the default of
        // 1.
        if (amount is < 1) {
            throw new ArgumentException("Value cannot be less than 1.", nameof(amount));
        }
        
        Duration = duration ?? TimeSpan.Zero;
        Amount = amount ?? 1;
    }

    public TimeSpan Duration { get; }

    public int Amount { get; }

    public override string ToString() => $"{nameof(Duration)}: {Duration}; {nameof(Amount)}: {Amount:d}";
}
