/*
 * Picks the item template for a selection analysis rule by its target, looking up "fileTemplate",
 * "folderTemplate" or "virtualMachineTemplate" from the container's resources. Any other item, an
 * unmatched target or a container that is not a FrameworkElement gets null.
 */
using System.Windows;
using System.Windows.Controls;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.ViewModel.Common;

namespace GarroTia.ViewModel.Common
{
    public class RulesItemDataTemplateSelector : DataTemplateSelector
    {
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			FrameworkElement element = container as FrameworkElement;

			if ( element != null && item != null && item is SelectionAnalysisRule )
			{
				var selectionAnalysisRule = item as SelectionAnalysisRule;
				switch (selectionAnalysisRule.RuleTarget)
				{
					case RuleTarget.File:
						// FindResource searches upward from the container, so the templates can be
						// defined in any enclosing resource scope.
						return element.FindResource("fileTemplate") as DataTemplate;
					case RuleTarget.Folder:
						return element.FindResource("folderTemplate") as DataTemplate;
					case RuleTarget.VirtualMachine:
						return element.FindResource("virtualMachineTemplate") as DataTemplate;					
                    default:
                        break;
                }
			}

			return null;
		}
    }
}
