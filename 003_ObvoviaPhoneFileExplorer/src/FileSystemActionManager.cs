/*
 * Builds the actions a file explorer offers for a selection of files and directories. Each action
 * is a FileSystemAction with a caption, a category and a callback that runs later with a
 * dispatcher and reports back through a completion delegate. GetActions builds the default list
 * from protected Add* helpers, and a subclass that overrides it can add the upload, move, copy,
 * property, link and create helpers as well. Each helper checks the selection context and the file
 * system's Can* permissions before adding anything. When an action runs it calls the async file
 * system, drops finished items from the selection manager, and shows forms, questions or errors
 * through the app service. Batch work fans out through ExecuteMany, and every modifying action
 * first checks IsTrial and offers a purchase instead of doing the work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Obvovia.Phone.Collections;
using Obvovia.Phone.FileSystem;
using Obvovia.Phone.FileExplorer.Resources;

namespace Obvovia.Phone.FileExplorer
{
	using Obvovia.Phone.Common; // inside the namespace, so Tuple is Common's, not System's
	/// <summary>
	/// Actions manager for file systems
	/// </summary>
	public class FileSystemActionManager : IActionManager
	{	
		#region Properties

		/// <summary>
		/// Gets the file system.
		/// </summary>
		/// <value>The file system.</value>
		public IFileSystemAsync FileSystem { get; private set; }
		
		/// <summary>
		/// Gets the currency.
		/// </summary>
		/// <value>The currency.</value>
		public IFileSystemCurrency Currency { get; private set; }
		
		/// <summary>
		/// Gets the app service.
		/// </summary>
		/// <value>The app service.</value>
		public IAppService AppService { get; private set; }

		/// <summary>
		/// Gets the visual manager.
		/// </summary>
		/// <value>The visual manager.</value>
		public IVisualsManager VisualsManager { get; private set; }

		/// <summary>
		/// Gets the selection manager.
		/// </summary>
		/// <value>The selection manager.</value>
		public IFileSystemSelectionManager SelectionManager { get; private set; }

		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="FileSystemActionManager"/> class.
		/// </summary>
		/// <param name="appService">The app service.</param>
		/// <param name="currencyManager">The currency manager.</param>
		/// <param name="fileSystem">The file system.</param>
		/// <param name="visualsManager">The visuals manager.</param>
		/// <param name="selectionManager">The selection manager.</param>
		public FileSystemActionManager(IAppService appService, IFileSystemCurrency currencyManager, IFileSystemAsync fileSystem, 
			IVisualsManager visualsManager, IFileSystemSelectionManager selectionManager)
		{
			// The five collaborators are stored as given. Action callbacks read them through these
			// properties when they run, not when the action list is built.
			AppService = appService;
			Currency = currencyManager;
			FileSystem = fileSystem;
			VisualsManager = visualsManager;
			SelectionManager = selectionManager;
		}

		#endregion

		#region Methods

		#region IActionManager

		/// <summary>
		/// Returns the actions for the specified context. 
		/// </summary>
		/// <param name="context">The selection context.</param>
		/// <param name="targetDirectoryId">The folder where the options are being displayed (the named directory).</param>
		public virtual IEnumerable<FileSystemAction> GetActions(FileSystemActionContext context, string targetDirectoryId)
		{
			// The order of the Add* calls is the order of the returned actions: open directory,
			// open file, delete directories, delete files, refresh. A helper whose context check
			// or permission check fails adds nothing, so the list may be shorter.
			var actions = new List<FileSystemAction>();
			AddOpenDirectoryAction(context, actions);
			AddOpenFileAction(context, actions);

			AddDeleteDirectories(context, actions);
			AddDeleteFiles(context, actions);

			AddRefreshAction(context, actions);

			// Returned as an array copy of the local list, so the caller's result does not share
			// the list the helpers filled.
			return actions.ToArray();
		}

		#endregion
		#region Actions

		#region Navigate
        
		/// <summary>
		/// Adds the open action. This option allow to navigate among the file system hierarchy
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="actions">The actions.</param>
		protected void AddOpenDirectoryAction(FileSystemActionContext context, List<FileSystemAction> actions)
		{
			// Offered only for a single selected directory. The path and id are resolved inside
			// the callback, when the user picks the action, not when the list is built.
			if (context.IsSingleDirectory)
			{
				var action = new FileSystemAction(GlobalResources.OpenLabel, context, 
					(a, e, completed) =>
						{
							// Set current directory on the selected directory
							var directoryPath = Path.Combine(context.SingleGroup.BaseDirectory, context.SingleDirectory.Id);
							// The group's base directory and the selected directory's Id are
							// combined into a path, which the file system turns back into an id.
							// For example, base "Music" and Id "Rock" give Path.Combine("Music",
							// "Rock"), and that directory's id becomes current.
							var directoryId = FileSystem.GetDirectoryId(directoryPath);
							// The currency callback is translated for the action: a result with no
							// error becomes a successful AsyncResponse, and any error is passed on
							// unchanged as the failure. The true argument is passed through to
							// SetCurrentDirectory as is.
							Currency.SetCurrentDirectory(directoryId, true, r => completed(r.Error == null ? new AsyncResponse(true) : new AsyncResponse(r.Error)));						
						})
						{
							// Marked as the default action of the selection, in the Open category,
							// like the open-file and directory-link actions.
							Category = FileSystemActionCategory.Open,
							IsDefault = true
						};
				actions.Add(action);
			}
		}

		#endregion

		#region Files

		/// <summary>
		/// Adds the open file action. This action executes the default action for a file type defined on the smartphone.
		/// When a photo is chosen and 'openPhotosInAlbum' is set to true, the album experience is loaded instead.
		/// </summary>
		/// <param name="context">The selection context.</param>
		/// <param name="actions">The actions.</param>
		protected void AddOpenFileAction(FileSystemActionContext context, List<FileSystemAction> actions, bool openPhotosInAlbum = true)
		{
			if (context.IsSingleFile)
			{
				// The file and its full path are captured once here. The CanOpenFile check and the
				// non-album branch of the callback both use the same path.
				var file = context.SingleFile;
				var filePath = Path.Combine(context.SingleGroup.BaseDirectory, context.SingleFile.Id);
				// Because && binds tighter than ||, this reads as (photo and album mode) or
				// CanOpenFile. So a photo with openPhotosInAlbum true is offered without asking
				// the app service, while any other file needs CanOpenFile to return true for its
				// content type and path.
				if (file is IFileSystemPhoto && openPhotosInAlbum || AppService.CanOpenFile(file.ContentType, filePath))
				{
					actions.Add(new FileSystemAction(GlobalResources.OpenLabel, context, 
						(s, e, completed) =>
						{
							// The same test is repeated inside the callback, so a photo that
							// qualified through album mode opens the album, and every other file
							// goes to OpenFile.
							if (file is IFileSystemPhoto && openPhotosInAlbum)
							{
								// Opens the album starting from the selected photo
								FileSystem.GetFiles(context.SingleGroup.BaseDirectory, r =>
									{
										// GetFiles lists the photo's own directory. The position
										// of the photo in that listing becomes the album's
										// starting index. A listing error ends the action with
										// that error and no album is shown.
										if (r.Error == null)
										{
											// IndexOf returns -1 when the file is not among the
											// items the listing currently holds.
											int index = r.Result.IndexOf(file);
											// Only a -1 index on an IAsyncCollection triggers the
											// async lookup. A found index, or a -1 on any other
											// collection type, goes straight to the else branch
											// and is passed to OpenAlbum as is.
											if (index == -1 && r.Result is IAsyncCollection<FileSystemItem>)
											{
												// Use async index find if the list is not completely loaded
												(r.Result as IAsyncCollection<FileSystemItem>).GetIndexOfAsync(file, r2 =>
												{
													// If the async lookup reports an error, index keeps
													// its earlier value of -1, and the album is still
													// opened with it.
													if (r2.Error == null)
														index = r2.Result;														
													// OpenAlbum receives the directory, not the file
													// path, plus the start index. Completion is reported
													// right after the call.
													AppService.OpenAlbum(e.Dispatcher, context.SingleGroup.BaseDirectory, index);
													completed(new AsyncResponse(true));
												});
											}
											else
											{
												// Direct path for a found index, or for a listing
												// that cannot search asynchronously.
												AppService.OpenAlbum(e.Dispatcher, context.SingleGroup.BaseDirectory, index);
												completed(new AsyncResponse(true));
											}
										}
										else
											completed(new AsyncResponse(r.Error));
									});
							}
							else
							{
								// Non-photo files, or photos when album mode is off, go to the
								// platform's handler for the content type. Success is reported as
								// soon as the call returns.
								AppService.OpenFile(e.Dispatcher, file.ContentType, filePath);
								completed(new AsyncResponse(true));
							}
						})
						{
							IsDefault = true,
							Category = FileSystemActionCategory.Open
						});
				}
			}
		}

		#endregion

		#region Internet links

		/// <summary>
		/// Adds the open url action. This action sends the application to the URL configured for a directory.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="actions">The actions.</param>
		protected void AddOpenDirectoryLinkAction(FileSystemActionContext context, List<FileSystemAction> actions, string caption = null)
		{
			// The directory link action has no Can* check: any single selected directory gets it,
			// and its Link value is passed to NavigateUrl when the action runs.
			if (context.IsSingleDirectory)
			{
				// caption replaces the default OpenLabel only when it is non-null.
				actions.Add(new FileSystemAction(caption ?? GlobalResources.OpenLabel, context, 
					(s, e, completed) =>
					{
						// Completion is reported right after NavigateUrl is called, without
						// waiting for any result from it.
						AppService.NavigateUrl(e.Dispatcher, context.SingleDirectory.Link);
						completed(new AsyncResponse(true));
					})
					{
						IsDefault = true,
						Category = FileSystemActionCategory.Open
					});
			}
		}

		/// <summary>
		/// Adds the open file link action. This action sends the application to the URL configured for a file.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="actions">The actions.</param>
		protected void AddOpenFileLinkAction(FileSystemActionContext context, List<FileSystemAction> actions, string caption = null, bool isDefault = false)
		{
			// Same as the directory link action, but for a single file. IsDefault comes from the
			// caller and defaults to false, while the directory link is always default.
			if (context.IsSingleFile)
			{
				actions.Add(new FileSystemAction(caption ?? GlobalResources.OpenLabel, context, 
					(s, e, completed) =>
					{
						// Completion is reported right after NavigateUrl is called, without
						// waiting for any result from it.
						AppService.NavigateUrl(e.Dispatcher, context.SingleFile.Link);
						completed(new AsyncResponse(true));
					})
					{
						IsDefault = isDefault,
						Category = FileSystemActionCategory.Open
					});
			}
		}

		#endregion

		#region Upload

		/// <summary>
		/// Adds the upload files action.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="actions">The actions.</param>
		/// <param name="createItem">The create item.</param>
		/// <param name="createViewModel">The create view model.</param>
		/// <param name="caption">The caption.</param>
		/// <param name="filters">The filters.</param>
		/// <param name="multiSelect">if set to <c>true</c> [multi select].</param>
		protected void AddUploadFiles<T>(FileSystemActionContext context, List<FileSystemAction> actions,
			Func<FileSystemItem> createItem,
			Func<FileSystemItem, string, FileInfo, T> createViewModel, string caption = null,
			string[] filters = null, bool multiSelect = false, string uploadFileErrorMessage = null,
			string uploadFilesErrorMessage = null, string duplicatedFileErrorMessage = null,
			bool onlyTrusted = false, bool skipUploadForm = false, string installApplicationMessage = null)
             
		{
			// Upload is offered in two contexts. With an empty group it targets the group's base
			// directory; with one selected directory it targets that directory.
			if (context.IsEmptyGroup || context.IsSingleDirectory)
			{
				// Example: base "Docs" with selected directory Id "Work" targets
				// Path.Combine("Docs", "Work"), while an empty group targets "Docs" itself. The
				// callback captures this path, so the upload goes to the directory chosen when the
				// list was built.
				var directoryPath = context.IsSingleDirectory ? Path.Combine(context.SingleGroup.BaseDirectory, context.SingleDirectory.Id) : context.SingleGroup.BaseDirectory;
				// Write permission is checked once, against the target directory, when the action
				// list is built.
				if (FileSystem.CanUploadFile(directoryPath))
				{
					actions.Add(new FileSystemAction(caption ?? GlobalResources.UploadFilesLabel, context,
						(s, e, completed) =>
						{
							// In a trial build the user is only asked to buy. BuyApp runs on OK,
							// and the action completes with success whether or not anything is
							// bought, so nothing is uploaded.
							if (AppService.IsTrial)
								AppService.ShowQuestionAsync(e.Dispatcher, GlobalResources.BuyApplicationQuestion, null, r => { if (r == MessageBoxResult.OK) AppService.BuyApp(e.Dispatcher); completed(new AsyncResponse(true)); });
							else
								AppService.ChooseFilesAsync(e.Dispatcher, multiSelect, filters,
									r => 
										{
											// Success false from the file chooser ends the action
											// as not done. Success with an Error ends it as
											// failed.
											if (r.Success)
											{
												if (r.Error == null)
												{
													// Each chosen file gets a new item from createItem
													// and a view model built from that item, the file
													// name and the FileInfo. The tuple keeps the three
													// together, so the form edits view models while the
													// upload later reads the item and its FileInfo.
													var itemsViewModels = new List<Tuple<FileSystemItem, T, FileInfo>>();
													foreach (var fileInfo in r.Result)
													{
														var item = createItem();
														var viewModel = createViewModel(item, fileInfo.Name, fileInfo);
														itemsViewModels.Add(new Tuple<FileSystemItem, T, FileInfo>(item, viewModel, fileInfo));
													}

													// With skipUploadForm the items are uploaded exactly
													// as createItem and createViewModel left them, and
													// no form is shown.
													if (skipUploadForm)
														UploadFiles(e.Dispatcher, directoryPath, uploadFileErrorMessage, uploadFilesErrorMessage, duplicatedFileErrorMessage, itemsViewModels, completed);
													else
													{
														// The template lookup and the upload form are posted
														// to e.Dispatcher, so they run there rather than
														// inside the chooser's callback.
														e.Dispatcher.BeginInvoke(() =>
													                        	{
													                        		// Requests the file form template with true, the
													                        		// same flag the create-directory form passes. The
													                        		// property forms pass false.
													                        		var template = VisualsManager.GetFileFormTemplate(directoryPath, true);
															AppService.ShowUploadFormAsync(e.Dispatcher, itemsViewModels, template, caption ??
																	GlobalResources.UploadFilesLabel,
																	MessageBoxButton.OKCancel,
																	r2 =>
																	{
																		// Only OK starts the upload. Any other button ends
																		// the action as not done, and nothing is sent.
																		if (r2 == MessageBoxResult.OK)
																			UploadFiles(e.Dispatcher, directoryPath, uploadFileErrorMessage, uploadFilesErrorMessage, duplicatedFileErrorMessage, itemsViewModels, completed);
																		else
																			completed(new AsyncResponse(false));
																	});
														});
													}
												}
												else
													completed(new AsyncResponse(r.Error));
											}
											else completed(new AsyncResponse(false));
										});
						})
						{
							// Modify category, with an application bar icon, like create directory
							// and refresh.
							Category = FileSystemActionCategory.Modify,
							ApplicationBarIcon = new Uri("/icons/appbar.upload.rest.png", UriKind.Relative)
						});
				}
			}
		}

		/// <summary>
		/// Uploads all items in parallel into path through ExecuteMany. After every branch has
		/// reported, it shows one combined error message, or reports success.
		/// </summary>
		private void UploadFiles<T>(IDispatcher dispatcher, string path, string uploadFileErrorMessage, string uploadFilesErrorMessage, string duplicatedFileErrorMessage, List<Tuple<FileSystemItem, T, FileInfo>> itemsViewModels, Action<AsyncResponse> completed)
		{
			// Target paths are built here, after any form has closed, from each item's current Id.
			// Example: path "Docs" and Id "a.txt" give Path.Combine("Docs", "a.txt"), paired with
			// the item and its FileInfo.
			var pathsToUpload = itemsViewModels.Select(itemVM => new Tuple<string, FileSystemItem, FileInfo>(Path.Combine(path, itemVM.Item1.Id), itemVM.Item1, itemVM.Item3)).ToList();
			ExecuteMany<string, FileSystemItem, FileInfo, FileSystemItem>(
				(dirId, file, fileInfo, completed2) =>
				{
					// Each branch opens a read stream on the chosen file and passes it to
					// UploadFile. The progress callback is empty, and the upload result is
					// forwarded unchanged to the branch completion.
					var stream = fileInfo.OpenRead();
					FileSystem.UploadFile(dirId, file, stream, p => 
					{ 
					}, r => completed2(r));
				},
				pathsToUpload, results =>
				                                  	{
				                                  		// Failures are collected from the results, which
				                                  		// ExecuteMany stores in completion order, not in
				                                  		// upload order.
				                                  		var errors = results.Where(r => r.Error != null).Select(r => r.Error);
				                                  		if (errors.Count() > 0)
				                                  		{
				                                  			string message;
				                                  			// Two or more failures use the plural message with
				                                  			// the count and the joined messages. For example,
				                                  			// failures "A" and "B" format as (2, "A, B").
				                                  			// Exactly one failure uses a single-file message.
				                                  			if (errors.Count() != 1)
				                                  			{
				                                  				message = string.Format(uploadFilesErrorMessage ?? GlobalResources.UploadFilesError, errors.Count(), string.Join(", ", errors.Select(x => x.Message)));
				                                  			}
				                                  			else
				                                  			{
				                                  				// A duplicate is reported as such only when it is
				                                  				// the only failure. The message then names the
				                                  				// target directory path and the error text.
				                                  				if (errors.First() is DuplicatedFileException)
				                                  					message = string.Format(duplicatedFileErrorMessage ?? GlobalResources.DuplicatedFileError, path, errors.First().Message);
				                                  				else
				                                  					message = string.Format(uploadFileErrorMessage ?? GlobalResources.UploadFileError, errors.First().Message);
				                                  			}
				                                  			// The error dialog is requested before the action
				                                  			// completes. Null is passed for its last two
				                                  			// arguments.
				                                  			AppService.ShowErrorAsync(dispatcher, message, null, null);
				                                  			// Every failure, whatever its type, is wrapped in
				                                  			// one AggregateException that becomes the action's
				                                  			// error.
				                                  			completed(new AsyncResponse(new AggregateException(errors)));
				                                  		}
				                                  		else
				                                  			completed(new AsyncResponse(true));
				                                  	});
		}

		#endregion

		#region Move & Copy

		/// <summary>
		/// Adds the move here.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="targetDirectoryId">The target directory id.</param>
		/// <param name="actions">The actions.</param>
		protected void AddMoveHere(FileSystemActionContext context, string targetDirectoryId, List<FileSystemAction> actions)
		{
			#region Files

			// Move of files needs a non-empty selection with no directories in it. Every file in
			// every group must also be movable to targetDirectoryId plus the file's Id. A mixed
			// selection passes neither this test nor the directory test below, so no move action
			// is added.
			if (context.Items.Count() > 0 && context.Items.All(item => !item.IsDirectory)
				&& context.Groups.All(g => g.Files.All(item => FileSystem.CanMoveFile(Path.Combine(g.BaseDirectory, item.Id), Path.Combine(targetDirectoryId, item.Id)))))
			{
				actions.Add(new FileSystemAction(GlobalResources.MoveHereLabel, context,
					(s, e, completed) =>
						{
							// Trial builds only get the purchase question, and the action
							// completes as success without moving anything.
							if (AppService.IsTrial)
								AppService.ShowQuestionAsync(e.Dispatcher, GlobalResources.BuyApplicationQuestion, null, r => { if (r == MessageBoxResult.OK) AppService.BuyApp(e.Dispatcher); completed(new AsyncResponse(true)); });
							else
							{
								// Moves from all groups are flattened into one list of (source
								// path, target path, item). For example, base "A" and Id "x.jpg"
								// with target "B" give ("A/x" style Path.Combine("A", "x.jpg"),
								// Path.Combine("B", "x.jpg"), item).
								var transfers = context.Groups.SelectMany(g => g.Files.Select(item => new Tuple<string, string, FileSystemItem>(Path.Combine(g.BaseDirectory, item.Id), Path.Combine(targetDirectoryId, item.Id), item))).ToList();
								ExecuteMany<string, string, FileSystemItem, FileSystemItem>(
									(sourceFilePath, targetFilePath, item, completed2) =>
										FileSystem.MoveFile(sourceFilePath, targetFilePath, r => 
											{
												// Only a successful move drops the item from the
												// selection manager, under the parent path of its
												// source. The result is passed on in either case so
												// ExecuteMany can count the branch.
												if (r.Error == null)
													SelectionManager.RemoveItem(Path.GetParentPath(sourceFilePath), item);
												completed2(r);
											}),
									transfers, results =>
									                       	{
									                       		var errors = results.Where(r => r.Error != null).Select(r => r.Error);
									                       		// The message is plural with count and joined
									                       		// messages for two or more failures, and singular
									                       		// for one. Move has no separate duplicate message.
									                       		if (errors.Count() > 0)
									                       		{
									                       			string message;
									                       			if (errors.Count() != 1)
									                       				message = string.Format(GlobalResources.MoveFilesError, errors.Count(), string.Join(", ", errors.Select(x => x.Message)));
									                       			else
									                       				message = string.Format(GlobalResources.MoveFileError, errors.First().Message);
									                       			AppService.ShowErrorAsync(e.Dispatcher, message, null, null);
									                       			completed(new AsyncResponse(new AggregateException(errors)));
									                       		}
									                       		else
									                       			completed(new AsyncResponse(true));
									                       	});
							}
						})
						{
							// Uses the Copy category even though it moves.
							Category = FileSystemActionCategory.Copy
						});
			}
			#endregion

			#region Directories

			else if (context.Items.Count() > 0 && context.Items.All(item => item.IsDirectory)
				&& context.Groups.All(g => g.Directories.All(item => FileSystem.CanMoveDirectory(Path.Combine(g.BaseDirectory, item.Id), Path.Combine(targetDirectoryId, item.Id)))))
			{
				// The directory branch follows the file branch with CanMoveDirectory,
				// MoveDirectory and folder messages. Because of the else, at most one move action
				// is ever added.
				actions.Add(new FileSystemAction(GlobalResources.MoveHereLabel, context,
					(s, e, completed) =>
						{
							if (AppService.IsTrial)
								AppService.ShowQuestionAsync(e.Dispatcher, GlobalResources.BuyApplicationQuestion, null, r => { if (r == MessageBoxResult.OK) AppService.BuyApp(e.Dispatcher); completed(new AsyncResponse(true)); });
							else
							{
								// Flattens directories from all groups into (source path, target
								// path, item) triples, built the same way as for files.
								var transfers = context.Groups.SelectMany(g => g.Directories.Select(item => new Tuple<string, string, FileSystemItem>(Path.Combine(g.BaseDirectory, item.Id), Path.Combine(targetDirectoryId, item.Id), item))).ToList();
								ExecuteMany<string, string, FileSystemItem, FileSystemItem>(
									(sourceDirPath, targetDirPath, item, completed2) =>
										FileSystem.MoveDirectory(sourceDirPath, targetDirPath, r => 
											{
												// Only a successful directory move drops the item
												// from the selection manager, under the parent path
												// of its source. The result is passed on in either
												// case.
												if (r.Error == null)
													SelectionManager.RemoveItem(Path.GetParentPath(sourceDirPath), item);
												completed2(r);
											}),
									transfers, results =>
									                       	{
									                       		var errors = results.Where(r => r.Error != null).Select(r => r.Error);
									                       		if (errors.Count() > 0)
									                       		{
									                       			string message;
									                       			if (errors.Count() != 1)
									                       				message = string.Format(GlobalResources.MoveFoldersError, errors.Count(), string.Join(", ", errors.Select(x => x.Message)));
									                       			else
									                       				message = string.Format(GlobalResources.MoveFolderError, errors.First().Message);
									                       			AppService.ShowErrorAsync(e.Dispatcher, message, null, null);
									                       			completed(new AsyncResponse(new AggregateException(errors)));
									                       		}
									                       		else
									                       			completed(new AsyncResponse(true));
									                       	});
							}
						})
						{
							Category = FileSystemActionCategory.Copy
						});
			}

			#endregion
		}

		/// <summary>
		/// Adds the copy here.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="targetDirectoryId">The target directory id.</param>
		/// <param name="actions">The actions.</param>
		protected void AddCopyHere(FileSystemActionContext context, string targetDirectoryId, List<FileSystemAction> actions)
		{
			#region Files

			// Copy uses the same gate as move, with CanCopyFile: a non-empty, files-only selection
			// where every file can be copied to targetDirectoryId plus its Id.
			if (context.Items.Count() > 0 && context.Items.All(item => !item.IsDirectory)
				&& context.Groups.All(g => g.Files.All(item => FileSystem.CanCopyFile(Path.Combine(g.BaseDirectory, item.Id), Path.Combine(targetDirectoryId, item.Id)))))
			{
				actions.Add(new FileSystemAction(GlobalResources.CopyHereLabel, context,
					(s, e, completed) =>
						{
							if (AppService.IsTrial)
								AppService.ShowQuestionAsync(e.Dispatcher, GlobalResources.BuyApplicationQuestion, null, r => { if (r == MessageBoxResult.OK) AppService.BuyApp(e.Dispatcher); completed(new AsyncResponse(true)); });
							else
							{
								// Flattens files from all groups into (source path, target path,
								// item) triples, as the move action does.
								var transfers = context.Groups.SelectMany(g => g.Files.Select(item => new Tuple<string, string, FileSystemItem>(Path.Combine(g.BaseDirectory, item.Id), Path.Combine(targetDirectoryId, item.Id), item))).ToList();
								ExecuteMany<string, string, FileSystemItem, FileSystemItem>(
									(sourceFilePath, targetFilePath, item, completed2) =>
										FileSystem.CopyFile(sourceFilePath, targetFilePath, r =>
										{
											// A successful copy also drops the item from the
											// selection manager under its source parent, the same
											// way a move does.
											if (r.Error == null)
												SelectionManager.RemoveItem(Path.GetParentPath(sourceFilePath), item);
											completed2(r);
											}),
									transfers,
									results =>
									{
										var errors = results.Where(r => r.Error != null).Select(r => r.Error);
										if (errors.Count() > 0)
										{
											string message;
											// With exactly one failure, a DuplicatedFileException
											// gets the duplicate message naming targetDirectoryId.
											// Other single failures get the plain copy error. Two
											// or more failures use the plural message.
											if (errors.Count() != 1)
												message = string.Format(GlobalResources.CopyFilesError, errors.Count(), string.Join(", ", errors.Select(x => x.Message)));
											else
                                                if (errors.First() is DuplicatedFileException)
                                                    message = string.Format(GlobalResources.DuplicatedFileError, targetDirectoryId, errors.First().Message);
                                                else
												    message = string.Format(GlobalResources.CopyFileError, errors.First().Message);
											AppService.ShowErrorAsync(e.Dispatcher, message, null, null);
											completed(new AsyncResponse(new AggregateException(errors)));
										}
										else
											completed(new AsyncResponse(true));
									});
							}
						})
						{
							Category = FileSystemActionCategory.Copy
						});
			}

			#endregion

			#region Directories

			else if (context.Items.Count() > 0 && context.Items.All(item => item.IsDirectory)
				&& context.Groups.All(g => g.Directories.All(item => FileSystem.CanCopyDirectory(Path.Combine(g.BaseDirectory, item.Id), Path.Combine(targetDirectoryId, item.Id)))))
			{
				// Copying directories mirrors the file branch with CanCopyDirectory and
				// CopyDirectory. Only one of the two copy branches can add an action.
				actions.Add(new FileSystemAction(GlobalResources.CopyHereLabel, context,
					(s, e, completed) =>
						{
							if (AppService.IsTrial)
								AppService.ShowQuestionAsync(e.Dispatcher, GlobalResources.BuyApplicationQuestion, null, r => { if (r == MessageBoxResult.OK) AppService.BuyApp(e.Dispatcher); completed(new AsyncResponse(true)); });
							else
							{
								var transfers = context.Groups.SelectMany(g => g.Directories.Select(item => new Tuple<string, string, FileSystemItem>(Path.Combine(g.BaseDirectory, item.Id), Path.Combine(targetDirectoryId, item.Id), item))).ToList();
								ExecuteMany<string, string, FileSystemItem, FileSystemItem>(
									(sourceDirPath, targetDirPath, item, completed2) =>
										FileSystem.CopyDirectory(sourceDirPath, targetDirPath, true, r => 
											{
												if (r.Error == null)
													SelectionManager.RemoveItem(Path.GetParentPath(sourceDirPath), item);
												completed2(r);
											}),
									transfers,
									results =>
									{
										var errors = results.Where(r => r.Error != null).Select(r => r.Error);
										if (errors.Count() > 0)
										{
											string message;
											// The plural message is used for two or more failures.
											// A single DuplicatedDirectoryException names
											// targetDirectoryId, and any other single failure uses
											// the plain folder copy error.
											if (errors.Count() != 1)
												message = string.Format(GlobalResources.CopyFoldersError, errors.Count(), string.Join(", ", errors.Select(x => x.Message)));
											else
                                                if (errors.First() is DuplicatedDirectoryException)
                                                    message = string.Format(GlobalResources.DuplicatedFolderError, targetDirectoryId, errors.First().Message);
                                                else
												    message = string.Format(GlobalResources.CopyFolderError, errors.First().Message);
											AppService.ShowErrorAsync(e.Dispatcher, message, null, null);
											completed(new AsyncResponse(new AggregateException(errors)));
										}
										else
											completed(new AsyncResponse(true));
									});
							}
						})
						{
							Category = FileSystemActionCategory.Copy
						});
			}
			#endregion
		}

		#endregion

		#region Edit properties

		/// <summary>
		/// Adds the directory properties action. Displays an edit form for an existing directory.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="actions">The actions.</param>
		/// <param name="createViewModel">delegate to create the view model</param>
		/// <param name="caption">Defines an alternative caption for the action (overrides the resource).</param>
		protected void AddDirectoryProperties<T>(FileSystemActionContext context, List<FileSystemAction> actions,
			Func<FileSystemItem, T> createViewModel, string caption = null, string name = null, bool onlyInRoot = false)
			where T : FileSystemItemViewModel
		{
			// Offered for a single selected directory. Its path is built from the group's first
			// directory, which in this context is the selected one.
			if (context.IsSingleDirectory)
			{
				var directoryPath = Path.Combine(context.SingleGroup.BaseDirectory, context.SingleGroup.Directories.First().Id);
				// Update permission is checked once, when the action list is built, against that
				// directory path.
				if (FileSystem.CanUpdateDirectory(directoryPath))
				{
					actions.Add(new FileSystemAction(caption ?? GlobalResources.PropertiesLabel, context,
						(s, e, completed) =>
						{
							if (AppService.IsTrial)
								AppService.ShowQuestionAsync(e.Dispatcher, GlobalResources.BuyApplicationQuestion, null, r => { if (r == MessageBoxResult.OK) AppService.BuyApp(e.Dispatcher); completed(new AsyncResponse(true)); });
							else
							{
								var item = context.SingleGroup.Directories.First();
								// The view model wraps the directory item, and CommitChanges sets
								// the baseline before the form opens. HasChanges then reflects
								// only edits made in this form, and UndoChanges returns to that
								// baseline.
								var viewModel = createViewModel(item);
								viewModel.CommitChanges();

								// Display the form
								var template = VisualsManager.GetDirectoryFormTemplate(Path.Combine(context.SingleGroup.BaseDirectory, item.Id), false);
								AppService.ShowFormAsync(e.Dispatcher, viewModel, template, caption ?? GlobalResources.PropertiesLabel,
									MessageBoxButton.OKCancel,
									r =>
										{
											// The save runs only on OK with real changes. OK with
											// nothing changed falls into the else branch and, like
											// Cancel, undoes and reports the action as not done.
											if (r == MessageBoxResult.OK && viewModel.HasChanges())
											{
												// Save modifications
												FileSystem.UpdateDirectory(directoryPath, item,
														r2 =>
														{
															if (r2.Error != null)
															{
																// A duplicate name gets its own message naming the
																// base directory and the item's Name. Other failures
																// show the item's Name and the error text. Both end
																// the action with the file system's error.
																if (r2.Error is DuplicatedDirectoryException)
																	AppService.ShowErrorAsync(e.Dispatcher, string.Format(GlobalResources.DuplicatedFolderError, context.SingleGroup.BaseDirectory, item.Name), null, null);
																else
																	AppService.ShowErrorAsync(e.Dispatcher, string.Format(GlobalResources.UpdateFolderError, item.Name, r2.Error.Message), null, null);
																completed(new AsyncResponse(r2.Error));
															}
															else
																completed(new AsyncResponse(true));
														});
											}
											else
											{
												// UndoChanges returns the view model to the baseline
												// set before the form opened.
												viewModel.UndoChanges();
												// Changes are cancelled
												completed(new AsyncResponse(false));
											}
										});
							}
						}){ Category = FileSystemActionCategory.Properties });
				}
			}
		}

		/// <summary>
		/// Adds the edit file action. This option displays a view model form.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="actions">The actions.</param>
		/// <param name="createViewModel">delegate to create the view model</param>
		/// <param name="caption">Defines an alternative caption for the action (overrides the resource).</param>
		protected void AddFileProperties<T>(FileSystemActionContext context, List<FileSystemAction> actions,
			Func<FileSystemItem, T> createViewModel, string caption = null, string name = null, bool onlyInRoot = false)
			where T : FileSystemItemViewModel
		{
			if (context.IsSingleFile)
			{
				// File properties follow the directory flow. The path comes from the group's first
				// file, and CanUpdateFile is checked once when the action list is built.
				var filePath = Path.Combine(context.SingleGroup.BaseDirectory, context.SingleGroup.Files.First().Id);
				if (FileSystem.CanUpdateFile(filePath))
				{
					actions.Add(new FileSystemAction(caption ?? GlobalResources.PropertiesLabel, context,
						(s, e, completed) =>
							{
								if (AppService.IsTrial)
									AppService.ShowQuestionAsync(e.Dispatcher, GlobalResources.BuyApplicationQuestion, null, r => { if (r == MessageBoxResult.OK) AppService.BuyApp(e.Dispatcher); completed(new AsyncResponse(true)); });
								else
								{
									// The edited item is SingleFile, while filePath was built from
									// the group's first file.
									var item = context.SingleFile;
									var viewModel = createViewModel(item);
									// CommitChanges sets the baseline before the form, so
									// HasChanges and UndoChanges work against this form's edits.
									viewModel.CommitChanges();

									// Display the form
									var template = VisualsManager.GetFileFormTemplate(filePath, false);
									AppService.ShowFormAsync(e.Dispatcher, viewModel, template, caption ?? GlobalResources.PropertiesLabel,
										MessageBoxButton.OKCancel,
										r =>
											{
												// The save runs only on OK with changes. OK with
												// nothing changed falls into the else branch and,
												// like Cancel, undoes and ends the action as not
												// done.
												if (r == MessageBoxResult.OK && viewModel.HasChanges())
												{
													// Save modifications
													FileSystem.UpdateFile(filePath, item,
															r2 =>
															{
																if (r2.Error != null)
																{
																	// The duplicate message is formatted with the base
																	// directory and the item's Name. Other failures use
																	// UpdateFileError with the Name and the error text.
																	if (r2.Error is DuplicatedFileException)
																		AppService.ShowErrorAsync(e.Dispatcher, string.Format(GlobalResources.DuplicatedFileError, context.SingleGroup.BaseDirectory, item.Name), null, null);
																	else
																		AppService.ShowErrorAsync(e.Dispatcher, string.Format(GlobalResources.UpdateFileError, item.Name, r2.Error.Message), null, null);
																	completed(new AsyncResponse(r2.Error));
																}
																else
																	completed(new AsyncResponse(true));
															});
												}
												else
												{
													viewModel.UndoChanges();
													// Changes are cancelled
													completed(new AsyncResponse(false));
												}
											});
								}
							})
							{
								Category = FileSystemActionCategory.Properties
							});
				}
			}
		}

		#endregion

		#region Create directory

		/// <summary>
		/// Adds the create directory action.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="actions">The actions.</param>
		/// <param name="createItem">The delegate to create the new item.</param>
		/// <param name="createViewModel">The delegate to create the view model.</param>
		/// <param name="caption">Defines an alternative caption for the action (overrides the resource).</param>
		protected void AddCreateDirectory<T>(FileSystemActionContext context, List<FileSystemAction> actions,
			Func<FileSystemItem> createItem,
			Func<FileSystemItem, string, T> createViewModel, string caption = null, string name = null,
			string createFolderErrorMessage = null, string duplicatedFolderErrorMessage = null)
		{
			// Create directory is offered only in the empty-group context, and only when the
			// group's base directory allows a new directory there.
			if (context.IsEmptyGroup)
			{
				if (FileSystem.CanCreateDirectory(context.SingleGroup.BaseDirectory))
				{
					actions.Add(new FileSystemAction(caption ?? GlobalResources.NewFolderLabel, context, 
						(s, e, completed) =>
						{
							if (AppService.IsTrial)
								AppService.ShowQuestionAsync(e.Dispatcher, GlobalResources.BuyApplicationQuestion, null, r => { if (r == MessageBoxResult.OK) AppService.BuyApp(e.Dispatcher); completed(new AsyncResponse(true)); });
							else
							{
								// A new item comes from createItem each time the action runs. Its
								// view model starts with the caller's name, or NewFolderLabel when
								// name is null.
								var item = createItem();
								var viewModel = createViewModel(item, name ?? GlobalResources.NewFolderLabel);

								// Display the form
								var template = VisualsManager.GetDirectoryFormTemplate(context.SingleGroup.BaseDirectory, true);
								AppService.ShowFormAsync(e.Dispatcher, viewModel, template, caption ?? GlobalResources.NewFolderLabel,
								                         MessageBoxButton.OKCancel,
								                         r =>
								                         	{
																// Unlike the property forms, there is no HasChanges
																// check: OK always calls CreateDirectory in the base
																// directory, passing true as its third argument.
																if (r == MessageBoxResult.OK)
																	// Save new item
																	FileSystem.CreateDirectory(context.SingleGroup.BaseDirectory, item, true,
																		r2 =>
																		{
																			if (r2.Error != null)
																			{
																				// The two messages take their arguments in different
																				// orders. The duplicate message gets (base
																				// directory, name), and the create error gets (name,
																				// base directory, error text). Both ends report the
																				// file system's error.
																				if (r2.Error is DuplicatedDirectoryException)
																					AppService.ShowErrorAsync(e.Dispatcher, string.Format(duplicatedFolderErrorMessage ?? GlobalResources.DuplicatedFolderError, context.SingleGroup.BaseDirectory, item.Name), null, null);
																				else
																					AppService.ShowErrorAsync(e.Dispatcher, string.Format(createFolderErrorMessage ?? GlobalResources.CreateFolderError, item.Name, context.SingleGroup.BaseDirectory, r2.Error.Message), null, null);
																				completed(new AsyncResponse(r2.Error));
																			}
																			else
																				completed(new AsyncResponse(true));
																		});
							
																else
																	// Changes are cancelled, just in case
																	completed(new AsyncResponse(false));
								                         	});
							}
						})
						{
							Category = FileSystemActionCategory.Modify,
							ApplicationBarIcon = new Uri("/icons/appbar.folder.rest.png", UriKind.Relative)
						});
				}
			}
		}

		#endregion

		#region Delete

		/// <summary>
		/// Adds the delete directories action.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="actions">The actions.</param>
		/// <param name="captionSingular">Defines an alternative caption for a single item in the context of the action (overrides the resource).</param>
		/// <param name="captionPlural">>Defines an alternative caption for multiple items in the context of the action (overrides the resource).</param>
		/// <param name="questionSingular">Defines an alternative delete question for a single item in the context of the action (overrides the resource).</param>
		/// <param name="questionPlural">>Defines an alternative action for multiple items in the context of the action (overrides the resource).</param>
		protected void AddDeleteDirectories(FileSystemActionContext context, List<FileSystemAction> actions, string captionSingular = null, string captionPlural = null,
			string questionSingular = null, string questionPlural = null)
		{
			// Delete directories needs one group, the IsMultiDirectory context and permission to
			// delete every selected directory. The caption uses captionPlural unless exactly one
			// directory is selected, and either falls back to DeleteLabel.
			if (context.IsSingleGroup && context.IsMultiDirectory
				&& context.Directories.All(s => FileSystem.CanDeleteDirectory(Path.Combine(context.SingleGroup.BaseDirectory, s.Id))))
			{
				actions.Add(new FileSystemAction(!context.IsSingleDirectory ? captionPlural ?? GlobalResources.DeleteLabel :
					captionSingular ?? GlobalResources.DeleteLabel, context,
					(s, e, completed) =>
						{
							if (AppService.IsTrial)
								AppService.ShowQuestionAsync(e.Dispatcher, GlobalResources.BuyApplicationQuestion, null, r => { if (r == MessageBoxResult.OK) AppService.BuyApp(e.Dispatcher); completed(new AsyncResponse(true)); });
							else
							{
								// The question names the directory when one is selected, and
								// otherwise gives the count of the group's directories. For
								// example, three selected directories format DeleteFoldersQuestion
								// with 3.
								var message = context.IsSingleDirectory ? 
									string.Format(questionSingular ?? GlobalResources.DeleteFolderQuestion, context.SingleDirectory.Name)
									: string.Format(questionPlural ?? GlobalResources.DeleteFoldersQuestion, context.SingleGroup.Directories.Count());

								AppService.ShowQuestionAsync(e.Dispatcher, message, null, result =>
								{
									// Yes or OK both confirm, so the question works with either
									// button set. Any other answer ends the action as not done.
									if (result == MessageBoxResult.Yes || result == MessageBoxResult.OK)
									{
										// Pairs each directory's full path with its item, across
										// all groups.
										var items = context.Groups.SelectMany(g => g.Directories.Select(item => new Tuple<string, FileSystemItem>(Path.Combine(g.BaseDirectory, item.Id), item))).ToList();
										ExecuteMany<string, FileSystemItem, bool>(
											(sourceDirPath, item, completed2) => FileSystem.DeleteDirectory(sourceDirPath,
												r =>
												{
													// Success drops the item from the selection manager
													// and maps the branch result to true. Failure
													// carries the file system's error into the branch
													// result.
													if (r.Error == null)
													{
														SelectionManager.RemoveItem(Path.GetParentPath(sourceDirPath), item);
														completed2(new AsyncResult<bool>(true));
													}
													else
														completed2(new AsyncResult<bool>(r.Error));
												}),
											items, results =>
											{
												var errors = results.Where(r => r.Error != null).Select(r => r.Error);
												if (errors.Count() > 0)
												{
													// One failure uses the singular message with its
													// text. Two or more use the plural message with the
													// count and comma-joined messages.
													var errorMessage = errors.Count() == 1 ? string.Format(GlobalResources.DeleteFolderError, errors.First().Message) : string.Format(GlobalResources.DeleteFoldersError, errors.Count(), string.Join(", ", errors.Select(x => x.Message)));
													AppService.ShowErrorAsync(e.Dispatcher, errorMessage, null, null);
													completed(new AsyncResponse(new AggregateException(errors)));
												}
												else
													completed(new AsyncResponse(true));
											});
									}
									else
										completed(new AsyncResponse(false));
								});
							}
						}) { Category = FileSystemActionCategory.Modify });
			}
		}

		/// <summary>
		/// Adds the delete files.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="actions">The actions.</param>
		/// <param name="caption">Defines an alternative caption for the delete files action (overrides the resource).</param>
		/// <param name="questionSingular">Defines an alternative single question message (overrides the default question resource).</param>
		/// <param name="questionPlural">Defines an alternative plural message (overrides the resource).</param>
		protected void AddDeleteFiles(FileSystemActionContext context, List<FileSystemAction> actions, string caption = null, 
			string questionSingular = null, string questionPlural = null)
		{
			// Delete files uses the same gate for files: one group, IsMultiFile and every file
			// deletable. A single caption is used whatever the count.
			if (context.IsSingleGroup && context.IsMultiFile
				&& context.Files.All(s => FileSystem.CanDeleteFile(Path.Combine(context.SingleGroup.BaseDirectory, s.Id))))
			{
				actions.Add(new FileSystemAction(caption ?? GlobalResources.DeleteLabel, context,
					(s, e, completed) =>
						{
							if (AppService.IsTrial)
								AppService.ShowQuestionAsync(e.Dispatcher, GlobalResources.BuyApplicationQuestion, null, r => { if (r == MessageBoxResult.OK) AppService.BuyApp(e.Dispatcher); completed(new AsyncResponse(true)); });
							else
							{
								// The question names the file when one is selected, and otherwise
								// gives the count of the group's files.
								var message = context.IsSingleFile ?
									string.Format(questionSingular ?? GlobalResources.DeleteFileQuestion, context.SingleFile.Name)
									: string.Format(questionPlural ?? GlobalResources.DeleteFilesQuestion, context.SingleGroup.Files.Count());

								AppService.ShowQuestionAsync(e.Dispatcher, message, null, result =>
								{
									// Yes or OK both confirm. Any other answer ends the action as
									// not done, and no file is touched.
									if (result == MessageBoxResult.Yes || result == MessageBoxResult.OK)
									{
										// Pairs each file's full path with its item, across all
										// groups.
										var items = context.Groups.SelectMany(g => g.Files.Select(item => new Tuple<string, FileSystemItem>(Path.Combine(g.BaseDirectory, item.Id), item))).ToList();
										ExecuteMany<string, FileSystemItem, bool>(
											(sourceFilePath, item, completed2) => FileSystem.DeleteFile(sourceFilePath,
												r =>
												{
													// Success drops the item from the selection manager
													// and maps the branch result to true. Failure
													// carries the error into the branch result.
													if (r.Error == null)
													{
														SelectionManager.RemoveItem(Path.GetParentPath(sourceFilePath), item);
														completed2(new AsyncResult<bool>(true));
													}
													else
														completed2(new AsyncResult<bool>(r.Error));
												}),
												items, results =>
												{
													var errors = results.Where(r => r.Error != null).Select(r => r.Error);
													if (errors.Count() > 0)
													{
														// One failure uses the singular message with its
														// text. Two or more use the plural message with the
														// count and the joined messages.
														var errorMessage = errors.Count() == 1 ? string.Format(GlobalResources.DeleteFileError, errors.First().Message) : string.Format(GlobalResources.DeleteFilesError, errors.Count(), string.Join(", ", errors.Select(x => x.Message)));
														AppService.ShowErrorAsync(e.Dispatcher, errorMessage, null, null);
														completed(new AsyncResponse(new AggregateException(errors)));
													}
													else
														completed(new AsyncResponse(true));
												});
									}
									else
										completed(new AsyncResponse(false));
								});
							}
						})
				{ Category = FileSystemActionCategory.Modify });
			}
		}

		#endregion

		#region Refresh

		/// <summary>
		/// Adds the refresh action.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="actions">The actions.</param>
		protected void AddRefreshAction(FileSystemActionContext context, List<FileSystemAction> actions)
		{
			// Refresh is offered only in the empty-group context. It refreshes the group's base
			// directory, passing true for both flags.
			if (context.IsEmptyGroup)
			{
				var action = new FileSystemAction(GlobalResources.RefreshLabel, context,
					(s, e, completed) =>
					{
						FileSystem.Refresh(context.SingleGroup.BaseDirectory, true, true);
						// Success is reported right after Refresh is called, without waiting for
						// any callback.
						completed(new AsyncResponse(true));
					})
				{
					Category = FileSystemActionCategory.Refresh,
					ApplicationBarIcon = new Uri("/icons/appbar.refresh.rest.png", UriKind.Relative)
				};
				actions.Add(action);
			}
		}
		#endregion

		#endregion

		#region Helper methods

		/// <summary>
		/// Executes a set of parallel actions. The completed action is called when all the actions are finished.
		/// </summary>
		/// <param name="action">The aciton configured to execute in parallel.</param>
		/// <param name="parameters">The list of parameters for each execution branch.</param>
		/// <param name="completed">The delegate to execute when all the actions get completed.</param>
		public static void ExecuteMany<T1, T2, R>(Action<T1, T2, Action<AsyncResult<R>>> action,
			IList<Tuple<T1, T2>> parameters, Action<IList<AsyncResult<R>>> completed)
		{
			// Every branch is started in list order before any result is needed. The pending count
			// is set before the loop, so a branch that completes synchronously inside the loop
			// cannot reach zero early. With an empty list no branch runs, and completed is not
			// called.
			var pendingActions = parameters.Count;
			var results = new List<AsyncResult<R>>();
			foreach (var parameter in parameters)
			{
				// Each branch gets its own tuple's values and a callback. A branch must call that
				// callback exactly once for the count to reach zero.
				action(parameter.Item1, parameter.Item2, r =>
				{
					bool allCompleted;
					// The lock serializes the append and the decrement for callbacks that may
					// arrive on different threads. Exactly one callback sees the count reach zero,
					// and results are stored in completion order.
					lock (results)
					{
						results.Add(r);
						pendingActions--;
						allCompleted = pendingActions == 0;
					}
					// completed is called outside the lock by the last branch to finish, with the
					// full results list.
					if (allCompleted)
					{
						completed(results);
					}
				});
			}
		}

        /// <summary>
        /// Executes a set of parallel actions. The completed action is called when all the actions are finished.
        /// </summary>
        /// <param name="action">The aciton configured to execute in parallel.</param>
        /// <param name="parameters">The list of parameters for each execution branch.</param>
        /// <param name="completed">The delegate to execute when all the actions get completed.</param>  
        public static void ExecuteMany<T1, T2, T3, R>(Action<T1, T2, T3, Action<AsyncResult<R>>> action,
        	IList<Tuple<T1, T2, T3>> parameters, Action<IList<AsyncResult<R>>> completed)
        {
        	// Same scheme as the two-item overload, for three-item tuples: start every branch,
        	// count down under a lock, and let the last completion call completed with all
        	// results.
        	var pendingActions = parameters.Count;
        	var results = new List<AsyncResult<R>>();
        	foreach (var parameter in parameters)
        	{
        		action(parameter.Item1, parameter.Item2, parameter.Item3, r =>
        		{
        			bool allCompleted;
        			lock (results)
        			{
        				// Append and decrement happen together under the lock, so the result count
        				// and the pending count always add up to the number of branches.
        				results.Add(r);
        				pendingActions--;
        				allCompleted = pendingActions == 0;
        			}
        			if (allCompleted)
        			{
        				// The last branch to finish calls completed once, outside the lock, with
        				// every result in the order the branches finished.
        				completed(results);
        			}
        		});
        	}
        }
        #endregion

		#endregion
	}
}
