/*
 * Implements the feedback callbacks as no-ops that only reject null arguments, so reported errors
 * and removed batch files are dropped unless another IFeedbackProvider is supplied.
 */
using System;
using NullGuard;

namespace Amazon.Client.Metrics {
    internal class DefaultFeedbackHandler : IFeedbackProvider {
        public void OnError(Exception exc) {
            if (exc == null) {
                throw new ArgumentNullException(nameof(exc), "[NullGuard] exc is null.");
            }
        }

        public void OnMetricBatchRemoved(string fileName, MetricBatchDeleteReason reason) {
            if (fileName == null) {
                throw new ArgumentNullException(nameof(fileName), "[NullGuard] fileName is null.");
            }
        }
    }
}
