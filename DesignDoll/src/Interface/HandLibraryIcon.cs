/*
 * Shows one hand library entry as a 200 by 200 thumbnail in a Border, where border thickness 1
 * means selected and 0 means not selected; HandLibrary reads the same state. Clicking an
 * unselected icon writes its bend values into every selected hand tag of the selected model nodes,
 * on the side chosen by the right-hand tool, and selects that icon. Clicking the selected icon
 * closes the library window instead. A single context menu shared by all icons reorders the
 * "hand.srt" list and rebuilds the panel through HandLibrary.OpenLibrary, deletes the entry's
 * file, or rerenders its thumbnail. Clicks and selection changes are recorded in UndoAdmin groups;
 * reordering, deleting and thumbnail rebuilding add no undo group of their own.
 */
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DesignDoll;
using Interface.Properties;

namespace Interface
{
    class HandLibraryIcon : Border
    {
        /// <summary>
        /// One menu serves every icon; ContextMenu_Click finds the clicked icon through the menu's
        /// PlacementTarget.
        /// </summary>
        static ContextMenu menu;

        /// <summary>
        /// After construction this holds the file name and bend values; the thumbnail bytes are
        /// released.
        /// </summary>
        public HandLibraryNode node;
        public HandLibraryIcon(HandLibraryNode node)
        {
            if (menu == null)//ライブラリでは同じContextMenuを使い回す
            {
                menu = makeContextMenu();
            }
            ContextMenu = menu;

            ToolTip = new ToolTip() { Content = ToolTipAdmin.GetToolTip(167) };
            Cursor = Cursors.Hand;
            Margin = new Thickness(5);
            this.CornerRadius = new CornerRadius(5);
            // Starts unselected; selection is read elsewhere through BorderThickness.Left.
            this.BorderThickness = new Thickness(0);


            this.BorderBrush = (SolidColorBrush)App.Current.Resources["MySelectIconBack_Brush"];


            Image image = new Image();

            // The buffer must hold 200 × 200 pixels of 4 bytes each (160000 bytes), with a stride
            // of 800 bytes per row.
            image.Source = System.Windows.Media.Imaging.BitmapSource.Create(200, 200, 96.0, 96.0,
            System.Windows.Media.PixelFormats.Bgra32, null, node.thumbnail, 200 * 4);
            // Freezing makes the bitmap unmodifiable; RemakeIcon therefore assigns a new bitmap
            // instead of changing this one.
            image.Source.Freeze();

            // The bytes are no longer needed once the bitmap is built; RemakeIcon refills them
            // only for the moment it writes the file.
            node.thumbnail = null;

            Child = image;
            this.node = node;

            this.PreviewMouseLeftButtonUp += IconClick;
        }

        /// <summary>
        /// Shared handler; sender is the icon that was clicked.
        /// </summary>
        private static void IconClick(object sender, MouseButtonEventArgs e)
        {
            HandLibraryIcon icon = sender as HandLibraryIcon;
            if (icon is null) { return; }

            //Undo
            if (icon.BorderThickness.Left == 1)//選択されたアイコンがクリックされた
            {
                // Closing is undoable: undo reopens the window, redo closes it; the icon keeps its
                // border.
                UndoAdmin.StartUndo(UndoNodeType.Normal);
                UndoAdmin.AddActionData(PropertyWindow_Hand.LibraryWindowOpenFlg_ON, PropertyWindow_Hand.LibraryWindowOpenFlg_OFF);
                UndoAdmin.EndUndo();

                //選択が外れる
                PropertyWindow_Hand.LibraryWindowOpenFlg = false;
            }
            else
            {
                // Same offset rule as HandLibrary.SaveHelper, so an entry saved from one hand is
                // applied to whichever hand the tool currently selects.
                int number = 0;

                if (MainWindow.window.ToolRightHandToggleButton.IsChecked == true)
                {
                    number = HandTagData.HAND_BEND_COUNT / 2;
                }

                // One group covers the bend changes and the selection change, so a single undo
                // reverts both.
                UndoAdmin.StartUndo(UndoNodeType.Normal);

                //アクティブなモデルノード
                foreach (UC_ObjectListNode activeNode in TCObject.ObjListPanel.Children)
                {
                    // Only MODEL nodes count here, and every selected hand tag in them is updated.
                    if (activeNode.type == PropertyWindowType.MODEL && activeNode.IsSelected)
                    {
                        //アクティブなハンドタグ
                        foreach (UC_Tag activeTag in activeNode.TagPanel.Children)
                        {
                            if (activeTag.type == PropertyWindowType.HAND && activeTag.IsSelected)
                            {
                                HandTagData tag = (HandTagData)AllData.GetData(activeTag.DataKey);

                                //すべての指の値を更新
                                AllData.SpeedSettingListReady(tag, "_" + nameof(tag.bendRangeList));

                                // Stored value i goes to tag index i + number, after the ready
                                // call names the "_bendRangeList" field as the target.
                                for (int i = 0; i < icon.node.BendRangeList.Length; i++)
                                {
                                    AllData.SpeedSettingList(i + number, icon.node.BendRangeList[i]);
                                }
                            }
                        }
                    }
                }

                // Selection change happens inside the open undo group.
                SelectNode(icon);

                UndoAdmin.EndUndo();
            }
        }

        //選択ノード以外選択を外す
        private static void SelectNode(HandLibraryIcon select)
        {
            // Leaves only the given icon with thickness 1 and gives every other icon thickness 0.
            foreach (HandLibraryIcon icon in MainWindow.window.HandLibraryWrapPanel.Children)
            {
                //選択されたノード
                if (icon == select)
                {
                    //以前選択されていなければ
                    if (icon.BorderThickness.Left != 1)
                    {
                        // Recorded only when the state really changes; undo deselects and redo
                        // selects.
                        UndoAdmin.AddActionData(icon.SelectFalse, icon.SelectTrue);

                        icon.SelectTrue();
                    }
                }
                else
                {
                    //選択外す
                    if (icon.BorderThickness.Left != 0)
                    {
                        // Undo reselects the icon that was deselected here.
                        UndoAdmin.AddActionData(icon.SelectTrue, icon.SelectFalse);

                        icon.SelectFalse();
                    }
                }
            }
        }

        //順序変更
        private static void SortChange(string extensionName, int mode)
        {
            // node.fileName carries ".hld", while "hand.srt" stores names without it.
            string fileName = System.IO.Path.GetFileNameWithoutExtension(extensionName);
            string directoryPath = MainWindow.GetAppDataFilePath(MainWindow.GetAppDataFilePathType.handLibrary);
            string fileListPath = directoryPath + "\\" + "hand.srt";

            string[] arr = null;

            // Without a readable list nothing is reordered.
            if (!MainWindow.UsingReadStream(fileListPath, ref arr)) { return; }

            var list = new System.Collections.Generic.List<string>(arr);


            //対象があるか判定
            int num = -1;
            // Removes the first occurrence and remembers its index; num stays -1 if the name is
            // not listed.
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i] == fileName)
                {
                    num = i;
                    list.Remove(fileName);
                    break;
                }
            }

            // Example with [a, b, c, d] and c at index 2: after removal [a, b, d]; up inserts at 1
            // giving [a, c, b, d], down inserts at 3 giving [a, b, d, c]. When the name was not
            // listed, up and down both insert at 0. Any other mode moves to the top.
            switch (mode)
            {
                case 0://最上位
                default:
                    list.Insert(0, fileName);
                    break;

                case 1://上移動
                    list.Insert(System.Math.Max(num - 1, 0), fileName);
                    break;

                case 2://下移動
                    list.Insert(System.Math.Min(num + 1, list.Count), fileName);
                    break;

                case 3://最下位
                    list.Add(fileName);
                    break;
            }


            // The new order is saved before the panel is rebuilt from it.
            MainWindow.UsingWriteStream(list.ToArray(), fileListPath);

            // Rebuilt without an undo group and without a selected name, so every icon comes back
            // with thickness 0.
            HandLibrary.OpenLibrary("", false);
        }



        /// <summary>
        /// Used directly and as an undo/redo action; thickness 1 is the selected state.
        /// </summary>
        public void SelectTrue()
        {
            this.BorderThickness = new Thickness(1);
        }

        /// <summary>
        /// Thickness 0 is the unselected state, checked elsewhere through BorderThickness.Left.
        /// </summary>
        public void SelectFalse()
        {
            this.BorderThickness = new Thickness(0);
        }

        /// <summary>
        /// Six items in display order; each header is a localized resource string that
        /// ContextMenu_Click compares to decide the command.
        /// </summary>
        private static ContextMenu makeContextMenu()
        {
            ContextMenu menu = new ContextMenu();
            menu.Style = (Style)App.Current.Resources["MyContextMenuStyle"];

            makeContextMenuHelper(menu, Interface.Properties.Resources.string_iconTop);//最上位に移動
            makeContextMenuHelper(menu, Interface.Properties.Resources.string_iconUp);//上に移動
            makeContextMenuHelper(menu, Interface.Properties.Resources.string_iconDown);//下に移動
            makeContextMenuHelper(menu, Interface.Properties.Resources.string_iconBottom);//最下位に移動
            makeContextMenuHelper(menu, Interface.Properties.Resources.string_del);//削除
            makeContextMenuHelper(menu, Interface.Properties.Resources.string_remakeIcon);//再作成

            return menu;
        }
        /// <summary>
        /// Every item shares ContextMenu_Click, which tells items apart by header text alone.
        /// </summary>
        private static void makeContextMenuHelper(ContextMenu m, string header)
        {
            MenuItem mItem = new MenuItem();
            mItem.Header = header;
            mItem.Style = (Style)App.Current.Resources["MenuItemStyle1"];
            mItem.Foreground = (SolidColorBrush)App.Current.Resources["MyFontWhite_Brush"];
            mItem.Click += ContextMenu_Click;
            m.Items.Add(mItem);
        }

        private static void ContextMenu_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item is null) { return; }
            // Items are added straight to the menu, so Parent is the ContextMenu, and
            // PlacementTarget is the icon it was opened on.
            HandLibraryIcon icon = ((ContextMenu)item.Parent).PlacementTarget as HandLibraryIcon;

            if (icon is null) { return; }//ハンドライブラリアイコン


            string header = (string)item.Header;

            // Deletion asks for confirmation and records no undo.
            if (header.Equals(Interface.Properties.Resources.string_del))
            {
                if (MyMessageBoxYesNo.Show(MainWindow.window, Interface.Properties.Resources.message_del) == MyMessageBoxYesNo.Resulut.YES)
                {
                    // The file is looked up directly in the library folder by its stored name.
                    string filePath = MainWindow.GetAppDataFilePath(MainWindow.GetAppDataFilePathType.handLibrary) + "\\" + icon.node.fileName;
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }

                    // "hand.srt" is not edited here; the next OpenLibrary rewrite drops the name.
                    MainWindow.window.HandLibraryWrapPanel.Children.Remove(icon);
                }
            }
            else if (header.Equals(Interface.Properties.Resources.string_remakeIcon))
            {
                //アイコン再作成
                RemakeIcon(icon);
            }
            else if (header.Equals(Interface.Properties.Resources.string_iconTop))
            {
                //最上位に
                SortChange(icon.node.fileName, 0);
            }
            else if (header.Equals(Interface.Properties.Resources.string_iconUp))
            {
                //上に移動
                SortChange(icon.node.fileName, 1);
            }
            else if (header.Equals(Interface.Properties.Resources.string_iconDown))
            {
                //下に移動
                SortChange(icon.node.fileName, 2);

            }
            else if (header.Equals(Interface.Properties.Resources.string_iconBottom))
            {
                //最下位に
                SortChange(icon.node.fileName, 3);

            }
        }
        /// <summary>
        /// Rerenders an entry's thumbnail from the selected hand tag, under the same selection
        /// rules as HandLibrary.Save, and only when the tag's current bend values equal the stored
        /// ones.
        /// </summary>
        static void RemakeIcon(HandLibraryIcon icon)
        {
            // More than one selected tag is rejected, as in HandLibrary.Save.
            if (TCObject.SelectedTagCount > 1)
            {
                MyMessageBox.Show(MainWindow.window, Interface.Properties.Resources.message_handLibraryError);
                return;
            }


            foreach (UC_ObjectListNode uC_ObjectListNode in TCObject.ObjListPanel.Children)
            {
                //モデルノードの選択
                if (uC_ObjectListNode.IsSelected)
                {
                    foreach (UC_Tag uC_Tag in uC_ObjectListNode.TagPanel.Children)
                    {
                        //ハンドタグの選択
                        if (uC_Tag.IsSelected && uC_Tag.type == PropertyWindowType.HAND)
                        {
                            HandTagData tagData = (HandTagData)AllData.GetData(uC_Tag.DataKey);

                            //右手または左用の番号計算
                            int number = 0;
                            if (MainWindow.window.ToolRightHandToggleButton.IsChecked == true)
                            {
                                number = HandTagData.HAND_BEND_COUNT / 2;
                            }

                            // Exact float comparison: any value that differs, even slightly, stops
                            // with the not-modified message before any rendering.
                            for (int i = 0; i < icon.node.BendRangeList.Length; i++)
                            {
                                //アイテムの要素が一つでも違う場合はエラー
                                if (tagData.bendRangeList[number + i] != icon.node.BendRangeList[i])
                                {
                                    MyMessageBox.Show(MainWindow.window, Interface.Properties.Resources.message_notModified);
                                    return;
                                }
                            }
                            // Hidden or translucent rows are refused after the value check, with
                            // the same messages as HandLibrary.Save.
                            if (!uC_ObjectListNode.ObjectDrawFlg)
                            {
                                //非表示行の場合、エラー
                                MyMessageBox.Show(MainWindow.window, string.Format(Interface.Properties.Resources.message_commandFailed, Interface.Properties.Resources.string_hideObject));
                                return;
                            }
                            else if (uC_ObjectListNode.AlphaDrawFlg)
                            {
                                //透明度行の場合、エラー
                                MyMessageBox.Show(MainWindow.window, string.Format(Interface.Properties.Resources.message_commandFailed, Interface.Properties.Resources.string_translucentObject));
                                return;
                            }

                            //サムネイルの作成
                            HandLibrary.MakeHandThumbnailData(uC_ObjectListNode);
                            // Copied from the shared buffer right after the render.
                            icon.node.thumbnail = HandLibrary.thumbnailData;

                            Image image = icon.Child as Image;
                            if (image is null) { return; }

                            // A new bitmap replaces the frozen one; the same 200 × 200 BGRA size
                            // rules apply.
                            image.Source = System.Windows.Media.Imaging.BitmapSource.Create(200, 200, 96.0, 96.0,
                            System.Windows.Media.PixelFormats.Bgra32, null, icon.node.thumbnail, 200 * 4);
                            image.Source.Freeze();

                            // Overwrites the entry under its existing name, so its position in
                            // "hand.srt" stays the same.
                            MainWindow.UsingWriteStream(icon.node, MainWindow.GetAppDataFilePath(MainWindow.GetAppDataFilePathType.handLibrary) + "\\" + icon.node.fileName);

                            // Both references to the pixel data are cleared once the file is
                            // written.
                            icon.node.thumbnail = null;
                            HandLibrary.thumbnailData = null;

                            return;

                        }
                    }
                }
            }
        }
    }
}
