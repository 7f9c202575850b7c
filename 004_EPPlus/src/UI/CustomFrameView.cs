/*
 * Shows a template's custom frame as a translucent, selectable item on an edit canvas, and keeps
 * the underlying TemplateCustomFrame in step with moves, resizes and rotations. Each edit first
 * records an undo entry built from the pre-change state, then writes the new geometry into
 * _templateCustomFrame and passes it to UpdateTemplateItem. Undo entries are recorded only when
 * the view sits inside a CustomTemplateDialog, whose delegate commands carry out the add, remove
 * and change. SetVisualPropertyWithoutUndo works the other way, applying a stored frame to the
 * view without recording anything. IsContainToMovableArea decides whether a proposed rectangle
 * still overlaps the usable canvas area.
 */
using EPPlus.Data;
using EPPlus.Dialog;
using EPPlus.Util;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace EPPlus.UI
{
	public class CustomFrameView : EditViewItemBase
	{
		public const double CUSTOM_FRAME_WIDTH_MIN = 10.0;

		public const double CUSTOM_FRAME_HEIGHT_MIN = 10.0;

		private TemplateCustomFrame _templateCustomFrame;

		public float CUSTOM_FRAME_SCALE_MIN => 0.2f;

		public float CUSTOM_FRAME_SCALE_MAX => 2f;

		public TemplateCustomFrame TemplateCustomFrame
		{
			get
			{
				return _templateCustomFrame;
			}
			set
			{
				_templateCustomFrame = value;
			}
		}

		public CustomFrameView(TemplateDataManager templateDataManager, TemplateItemBase templateItem, Canvas parentCanvas, bool isUndo = false)
			: base(templateDataManager, templateItem, parentCanvas)
		{
			// templateItem must be a TemplateCustomFrame, since the next line reads its position
			// and size with no null check.
			TemplateCustomFrame = templateItem as TemplateCustomFrame;
			EditViewItemBase.SetRect(this, TemplateCustomFrame.TopLeft.X, TemplateCustomFrame.TopLeft.Y, TemplateCustomFrame.Size.Width, TemplateCustomFrame.Size.Height);
			base.IsSelectable = true;
			base.CanDetileSetting = true;
			base.CanAlign = true;
			base.CanMove = true;
			base.CanRotate = true;
			base.IsRemovable = true;
			base.IsFrame = true;
			base.CanScaleDown = true;
			base.CanScaleUp = true;
			// The minimum is 10 mm each way converted to pixels, the same figure as the two
			// CUSTOM_FRAME_*_MIN constants; the maximum is the parent canvas size.
			base.MinItemSize = new Size(ScreenUtil.MM2PX(10.0), ScreenUtil.MM2PX(10.0));
			base.MaxItemSize = new Size(parentCanvas.Width, parentCanvas.Height);
			base.OutSideRuleObj = OutSideRule.Prohibited;
			base.Background = Brushes.Black;
			base.Opacity = 0.1;
			base.RotateAngle = _templateCustomFrame.Angle;
			base.ZOrderIndex = _templateCustomFrame.ZIndex;
			Path element = new Path
			{
				Style = base.Resources["ImageEditView_IconStyle"] as Style
			};
			IconDockPanel.Children.Add(element);
			base.IconDockPanel.Visibility = Visibility.Visible;
			base.IconDockPanel.Opacity = 1.0;
			base.ImageDockPanel.Children.Add(new Canvas());
			base.ItemId = _templateCustomFrame.itemId;
			// Callers pass isUndo as true to skip recording the add entry.
			if (!isUndo)
			{
				RegisterUndoAdd();
			}
		}

		/// <summary>
		/// Only records the removal for undo; nothing is removed here, and option is not read.
		/// Falls back to the cached frame when TemplateItem is not a TemplateCustomFrame.
		/// </summary>
		public override void DeleteTemplate(CacheDataOption option)
		{
			TemplateCustomFrame templateCustomFrame = TemplateItem as TemplateCustomFrame;
			if (templateCustomFrame == null)
			{
				templateCustomFrame = _templateCustomFrame;
			}
			if (templateCustomFrame != null)
			{
				RegisterUndoRemove(templateCustomFrame);
			}
		}

		public override TemplateItemBase GetCopyTemplateItem()
		{
			return new TemplateCustomFrame(_templateCustomFrame);
		}

		protected override void UpdateTemplateDataAngle()
		{
			// The undo entry is built before the angle is written, so it reflects the pre-rotation
			// state.
			RegisterUndoChange(TemplateItem as TemplateCustomFrame);
			_templateCustomFrame.Angle = (float)base.RotateAngle;
			UpdateTemplateItem(_templateCustomFrame);
		}

		protected override void UpdateTemplateDataScale(ScaleCheckTypes type)
		{
			RegisterUndoChange(TemplateItem as TemplateCustomFrame);
			// Size is a struct, so it is read, changed and assigned back whole. type is not read;
			// the new size comes from the view's current Width and Height.
			Size size = _templateCustomFrame.Size;
			size.Width = base.Width;
			size.Height = base.Height;
			_templateCustomFrame.Size = size;
			// Resizing can move the top-left corner, so it is refreshed before the item is stored.
			UpdateTopleft();
			UpdateTemplateItem(_templateCustomFrame);
		}

		protected override void ResizeThumb_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
		{
			UpdateTemplateDataScale(ScaleCheckTypes.UpDown);
			OnActionFinished(ActionEventArgs.ActionType.Resize);
		}

		/// <summary>
		/// Passing false stores the new position without an undo entry.
		/// </summary>
		protected override void UpdateTemplate(bool isUndo = true)
		{
			if (isUndo)
			{
				RegisterUndoChange(TemplateItem as TemplateCustomFrame);
			}
			UpdateTopleft();
			UpdateTemplateItem(_templateCustomFrame);
		}

		private void UpdateTopleft()
		{
			_templateCustomFrame.TopLeft = GetVisualRect().TopLeft;
		}

		/// <summary>
		/// Returns true when the frame, rotated by rotateAngle degrees about its centre, overlaps
		/// the canvas area shrunk by ValidAreaInnerMargin on each side; full containment is not
		/// required.
		/// </summary>
		public override bool IsContainToMovableArea(Rect orgRect, double rotateAngle)
		{
			double validAreaInnerMargin = ValidAreaInnerMargin;
			Point[] frameCorners = new Point[4]
			{
				orgRect.TopLeft,
				orgRect.TopRight,
				orgRect.BottomRight,
				orgRect.BottomLeft
			};
			if (rotateAngle != 0.0)
			{
				Matrix m = default(Matrix);
				Point point = new Point(orgRect.X + orgRect.Width / 2.0, orgRect.Y + orgRect.Height / 2.0);
				m.RotateAt(rotateAngle, point.X, point.Y);
				frameCorners = new Point[4]
				{
					m.Transform(orgRect.TopLeft),
					m.Transform(orgRect.TopRight),
					m.Transform(orgRect.BottomRight),
					m.Transform(orgRect.BottomLeft)
				};
			}
			Canvas parentCanvas = VisualUtil.FindVisualParent<Canvas>(this);
			Rect movableRect = new Rect(0.0, 0.0, parentCanvas.ActualWidth, parentCanvas.ActualHeight);
			// An axis shrinks only if it is longer than twice the margin, otherwise it keeps its
			// full length. For example, a 300-wide canvas with margin 10 gives an area from x=10
			// to x=290.
			if (movableRect.Width > validAreaInnerMargin * 2.0)
			{
				movableRect.Offset(validAreaInnerMargin, 0.0);
				movableRect.Width -= validAreaInnerMargin * 2.0;
			}
			if (movableRect.Height > validAreaInnerMargin * 2.0)
			{
				movableRect.Offset(0.0, validAreaInnerMargin);
				movableRect.Height -= validAreaInnerMargin * 2.0;
			}
			// Overlap is found in three steps: a frame corner inside the area, a frame edge
			// crossing an area edge, or a frame diagonal crossing an area edge.
			foreach (Point corner in frameCorners)
			{
				if (movableRect.Contains(corner))
				{
					return true;
				}
			}
			Point[] areaCorners = new Point[4]
			{
				movableRect.TopLeft,
				movableRect.TopRight,
				movableRect.BottomRight,
				movableRect.BottomLeft
			};
			for (int j = 0; j < 4; j++)
			{
				for (int k = 0; k < 4; k++)
				{
					if (Math2D.IntersectionPoint(areaCorners[j], areaCorners[(j + 1) % 4], frameCorners[k], frameCorners[(k + 1) % 4]).HasValue)
					{
						return true;
					}
				}
			}
			// The points run clockwise from top-left, so the diagonals are corner 0 to 2 and
			// corner 1 to 3.
			for (int l = 0; l < 4; l++)
			{
				for (int m = 0; m < 2; m++)
				{
					if (Math2D.IntersectionPoint(areaCorners[l], areaCorners[(l + 1) % 4], frameCorners[m], frameCorners[m + 2]).HasValue)
					{
						return true;
					}
				}
			}
			return false;
		}

		public override void SetVisualPropertyWithoutUndo(TemplateItemBase templateItem)
		{
			if (templateItem == null)
			{
				return;
			}
			// Copies geometry and z-index from templateItem into the cached frame, then applies
			// that frame to the view.
			TemplateCustomFrame templateCustomFrame = templateItem as TemplateCustomFrame;
			TemplateCustomFrame templateCustomFrame2 = _templateCustomFrame;
			templateCustomFrame2.TopLeft = templateCustomFrame.TopLeft;
			templateCustomFrame2.Size = templateCustomFrame.Size;
			templateCustomFrame2.Angle = templateCustomFrame.Angle;
			templateCustomFrame2.zindex = templateCustomFrame.zindex;
			base.Width = templateCustomFrame2.Size.Width;
			base.Height = templateCustomFrame2.Size.Height;
			base.RotateAngle = templateCustomFrame2.Angle;
			Point topLeft = templateCustomFrame2.TopLeft;
			// For any angle whose whole-degree part is not a multiple of 180 (45 as well as 90),
			// TopLeft is taken as the corner of a box with width and height swapped. The unrotated
			// box is then placed around the same centre. Example: TopLeft (0,0), size 100 by 40,
			// angle 90 gives centre (20,50) and placed top-left (-30,30).
			if ((int)templateCustomFrame2.Angle % 180 != 0)
			{
				double x = templateCustomFrame2.TopLeft.X + templateCustomFrame2.Size.Height / 2.0;
				double y = templateCustomFrame2.TopLeft.Y + templateCustomFrame2.Size.Width / 2.0;
				Size size = new Size(templateCustomFrame2.Size.Width, templateCustomFrame2.Size.Height);
				topLeft = new Point(x - size.Width / 2.0, y - size.Height / 2.0);
			}
			Canvas.SetLeft(this, topLeft.X);
			Canvas.SetTop(this, topLeft.Y);
			UpdateTemplateItem(templateCustomFrame2);
			InvalidateVisual();
		}

		private void RegisterUndoAdd()
		{
			// With no CustomTemplateDialog ancestor, no undo entry is made, because the commands
			// come from that dialog.
			CustomTemplateDialog customTemplateDialog = VisualUtil.FindVisualParent<CustomTemplateDialog>(OutputCanvas);
			if (customTemplateDialog == null)
			{
				return;
			}
			// While the UndoManager is reserving, the entry is added to ReservingCommand instead
			// of being pushed on its own; an add entry carries only the item id.
			if (ProjectManager.GetInstance().UndoManager.IsReserving)
			{
				ProjectManager.GetInstance().UndoManager.ReservingCommand.Add(new UndoManager.UndoCommand<EditViewControl.UndoRedoCommonDelegateCommandArgs>(customTemplateDialog.UndoAddDelegateCommand, new EditViewControl.UndoRedoCommonDelegateCommandArgs(base.ItemId)), custom: false);
			}
			else
			{
				ProjectManager.GetInstance().UndoManager.Push(new UndoManager.UndoCommand<EditViewControl.UndoRedoCommonDelegateCommandArgs>(customTemplateDialog.UndoAddDelegateCommand, new EditViewControl.UndoRedoCommonDelegateCommandArgs(base.ItemId)), custom: false);
			}
		}

		private void RegisterUndoRemove(TemplateCustomFrame current)
		{
			if (current != null)
			{
				CustomTemplateDialog customTemplateDialog = VisualUtil.FindVisualParent<CustomTemplateDialog>(OutputCanvas);
				if (customTemplateDialog != null)
				{
					// The entry carries the item id and a new TemplateCustomFrame constructed from
					// current; reserving or pushing follows the same rule as RegisterUndoAdd.
					TemplateCustomFrame templateCustomFrame = new TemplateCustomFrame(current);
					if (ProjectManager.GetInstance().UndoManager.IsReserving)
					{
						ProjectManager.GetInstance().UndoManager.ReservingCommand.Add(new UndoManager.UndoCommand<EditViewControl.UndoRedoCommonDelegateCommandArgs>(customTemplateDialog.UndoRemoveDelegateCommand, new EditViewControl.UndoRedoCommonDelegateCommandArgs(base.ItemId, new TemplateCustomFrame(templateCustomFrame))), custom: false);
					}
					else
					{
						ProjectManager.GetInstance().UndoManager.Push(new UndoManager.UndoCommand<EditViewControl.UndoRedoCommonDelegateCommandArgs>(customTemplateDialog.UndoRemoveDelegateCommand, new EditViewControl.UndoRedoCommonDelegateCommandArgs(base.ItemId, new TemplateCustomFrame(templateCustomFrame))), custom: false);
					}
				}
			}
		}

		private void RegisterUndoChange(TemplateCustomFrame before)
		{
			if (before != null)
			{
				CustomTemplateDialog customTemplateDialog = VisualUtil.FindVisualParent<CustomTemplateDialog>(OutputCanvas);
				if (customTemplateDialog != null)
				{
					// Same shape as RegisterUndoRemove but bound to UndoChangeDelegateCommand;
					// callers pass the state from before their edit.
					TemplateCustomFrame templateCustomFrame = new TemplateCustomFrame(before);
					if (ProjectManager.GetInstance().UndoManager.IsReserving)
					{
						ProjectManager.GetInstance().UndoManager.ReservingCommand.Add(new UndoManager.UndoCommand<EditViewControl.UndoRedoCommonDelegateCommandArgs>(customTemplateDialog.UndoChangeDelegateCommand, new EditViewControl.UndoRedoCommonDelegateCommandArgs(base.ItemId, new TemplateCustomFrame(templateCustomFrame))), custom: false);
					}
					else
					{
						ProjectManager.GetInstance().UndoManager.Push(new UndoManager.UndoCommand<EditViewControl.UndoRedoCommonDelegateCommandArgs>(customTemplateDialog.UndoChangeDelegateCommand, new EditViewControl.UndoRedoCommonDelegateCommandArgs(base.ItemId, new TemplateCustomFrame(templateCustomFrame))), custom: false);
					}
				}
			}
		}
	}
}
