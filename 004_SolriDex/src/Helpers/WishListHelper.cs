/*
 * Runs the user flows for wish lists: deleting one, removing items, renaming and creating. Each
 * flow first asks the user, through a confirmation or a text-input popup. It then shows a loader
 * around the API call and an alert when the call fails. Delete and remove return true only when
 * the user confirmed and the API reported success. Rename returns its outcome together with the
 * popup's result, and create reports success through a callback.
 */
namespace SolriDex.Helpers
{
	using System;
	using System.Collections.Generic;
	using System.Threading.Tasks;
	using ApiModels;
	using Rg.Plugins.Popup.Pages;
	using SolriDex.Views.Popup;

	public class WishListHelper
	{
		public static async Task<bool> DeleteWishList(WishListHeader header)
		{
			var confirmResult = await PopupHelper.Confirm(
				$"Are you sure you want to delete the Wish List \'{header.Name}\'?\n\nThis action cannot be undone",
				"Confirm Delete",
				"Yes",
				"No"
			);

			if (confirmResult)
			{
				PopupHelper.ShowLoader("Deleting");

				var response = await ApiHelper.CurrentAccess.DeleteWishList(header.Id);

				await PopupHelper.HideLoader();

				if (response.IsSuccess)
				{
					return true;
				}

				await PopupHelper.Alert(
					$"There has been an error deleting the Wish List \'{header.Name}\'.\n\nPlease try again, or contact us for assistance.",
					"",
					"Close"
				);
			}

			return false;
		}

		public static async Task<bool> RemoveItemFromWishList(long id, long itemId)
		{
			var confirmResult = await PopupHelper.Confirm(
				"Are you sure you want to delete this item?",
				"Confirm Delete",
				"Yes",
				"No"
			);

			if (confirmResult)
			{
				// Reuses confirmResult, so the method returns false for a cancelled prompt and
				// otherwise the removal outcome.
				confirmResult = await _RemoveItemsFromWishList(id, new List<long>() { itemId }, "There has been an error deleting the item.");
			}

			return confirmResult;
		}

		public static async Task<bool> RemoveItemsFromWishList(long id, IEnumerable<long> itemIds)
		{
			var confirmResult = await PopupHelper.Confirm(
				$"Are you sure you want to remove these items?",
				"Confirm Delete",
				"Yes",
				"No"
			);

			if (confirmResult)
			{
				confirmResult = await _RemoveItemsFromWishList(id, itemIds, "There has been an error deleting the items.");
			}

			return confirmResult;
		}

		/// <summary>
		/// Shared by the single-item and multi-item removals. The loader is hidden before the
		/// response is checked, so any error alert appears after it is gone.
		/// </summary>
		private static async Task<bool> _RemoveItemsFromWishList(long id, IEnumerable<long> itemIds, string errorText)
		{
			PopupHelper.ShowLoader("Removing");

			var response = await ApiHelper.CurrentAccess.RemoveItemsFromWishList(id, itemIds);

			await PopupHelper.HideLoader();

			if (response.IsSuccess)
			{
				return true;
			}

			await PopupHelper.Alert(
				errorText,
				"",
				"Close"
			);

			return false;
		}

		public static async Task<(bool renamed, string name)> RenameWishList(WishListHeader header)
		{
			var view = new TextInputPopupView(
							"Wish List Name",
							"Rename",
							header.Name,
							"Save",
							"Cancel",
							false);

			var popup = PopupHelper.InitializePopup<string>(view);
			await PopupHelper.AddPopup(popup, true);

			var renameSuccess = false;
			// On an API failure the handler returns without completing the popup's task or
			// removing it, so the method keeps waiting.
			view.Completed += async (sender, resultArgs) =>
			{
				if (resultArgs.Completed)
				{
					PopupHelper.ShowLoader("Renaming");

					var renameResult = await ApiHelper.CurrentAccess.RenameWishList(header.Id, resultArgs.Text);

					await PopupHelper.HideLoader();

					if (!renameResult.IsSuccess)
					{
						await PopupHelper.Alert($"Error renaming your Wish List:\n\n{renameResult.ErrorInfo}", "", "Close");
						return;
					}

					// Set before SetResult, because completing the task can resume the awaiting
					// method, which then reads renameSuccess.
					renameSuccess = true;
					popup.PageClosedTaskCompletionSource.SetResult(resultArgs.Text);
					await PopupHelper.RemovePopup(popup, true);
				}
			};

			var result = await popup.PageClosedTask;

			return (renameSuccess, result);
		}

		/// <summary>
		/// Returns as soon as the popup is shown; the list is created later, in the Completed
		/// handler.
		/// </summary>
		public static async void CreateWishList(Action<long, string> successFunc, string partNo = null, int qty = -1)
		{
			var view = new TextInputPopupView(
							"Wish List Name",
							"Add Wish List",
							string.Empty,
							"Create",
							"Cancel",
							true);

			var popup = PopupHelper.InitializePopup<string>(view);
			await PopupHelper.AddPopup(popup, true);

			view.Completed += async (completedSender, resultArgs) =>
			{
				if (resultArgs.Completed)
				{
					PopupHelper.ShowLoader("Creating");

					var createModel = new WishListModel()
					{
						Header = new WishListHeader()
						{
							Name = resultArgs.Text
						},
					};

					// Without a part number the list is created empty. With one, a qty below zero
					// becomes 1, so the default -1 gives 1 while 0 stays 0.
					if (partNo != null)
					{
						createModel.Items = new List<WishListItem>()
						{
							new WishListItem()
							{
								PartNo = partNo,
								Qty = qty >= 0 ? qty : 1
							}
						};
					}

					var createResult = await ApiHelper.CurrentAccess.CreateWishList(createModel);

					await PopupHelper.HideLoader();

					if (!createResult.IsSuccess)
					{
						await PopupHelper.Alert($"Error creating your Wish List:\n\n{createResult.ErrorInfo}", "", "Close");
						return;
					}

					// The callback receives the new list's id, converted from IDVal to long, and
					// the entered name, before the popup is removed.
					successFunc?.Invoke(Convert.ToInt64(createResult.IDVal), resultArgs.Text);

					await PopupHelper.RemovePopup(popup, true);
				}
			};
		}
	}
}
