/*
 * Handles the case where neither a local nor a cloud rule matched a folder record. It chooses a
 * SetStatusToWaitingRule when the folder is no longer selected for sync or its cloud node is
 * reported deleted. Selection is checked for the record and, when one is present, for the cloud
 * node.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.OperationConflictRule;
using JetBrains.Annotations;
using NullGuard;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.RuleConflictRules
{
	[NullGuard(ValidationFlags.Arguments)]
  public class BothRulesNullAndNonEmptyFolderShouldBeWaitingConflictRule : RuleConflictRule
  {
    private readonly IDependencyResolver _dependencyResolver;
    private readonly ISelectiveSyncService _selectiveSyncService;
    private readonly INodeService _nodeService;

    public BothRulesNullAndNonEmptyFolderShouldBeWaitingConflictRule(IDependencyResolver dependencyResolver, ISelectiveSyncService selectiveSyncService, INodeService nodeService)
    {
      _dependencyResolver = dependencyResolver;
      _selectiveSyncService = selectiveSyncService;
      _nodeService = nodeService;
    }

    [return: AllowNull]
    protected override async Task<IRule> ChooseRule(ILocalRule localRule, ICloudRule cloudRule, Node cloudNode, Node lastSyncNode, FilesSyncRecord fileSyncRecord, CancellationToken cancellationToken)
    {
      // Only the no-rule case is handled here, so any matched rule, local or cloud, makes this
      // return null.
      if (localRule != null || cloudRule != null)
      {
        return null;
      }

			if (fileSyncRecord == null)
			{
				return null;
			}

      // A null cloudNode makes the Kind test false, so the record's TargetType alone decides in
      // that case.
      if (fileSyncRecord.TargetType == TargetType.Folder || cloudNode?.Kind == "FOLDER")
      {
        var unselected = !_selectiveSyncService.IsRecordSelected(fileSyncRecord);

	      // This stays false when there is no cloud node, so a missing node never counts as moved
	      // out of the selection.
	      var movedNodeFromSelectedToUnselected = false;
	      if (cloudNode != null)
	      {
		      var selected = await _selectiveSyncService.IsNodeSelected(cloudNode).ConfigureAwait(false);

					movedNodeFromSelectedToUnselected = !selected;
	      }

				var nodeIsDeleted = await _nodeService.IsNodeDeleted(cloudNode, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);

        // Any one reason is enough. For example, a selected folder record whose cloud node is
        // still selected but which IsNodeDeleted reports as deleted still goes to waiting.
        if (unselected || movedNodeFromSelectedToUnselected || nodeIsDeleted)
        {
					return _dependencyResolver.GetService<SetStatusToWaitingRule>();
        }
      }

      return null;
    }
  }
}
