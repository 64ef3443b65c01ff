/*
 * Keeps the timing-point editor's controls in step with the points selected in pointList and
 * writes user edits back into them. LoadSelectedObjects fills copiedItems, currentPoint,
 * anchorPoint and lastPoint from the selection, and RefreshControls then picks which tab to show
 * and loads values into the controls. The preset helpers set the radio groups for either one point
 * or a whole selection. The change handlers share the isUpdating flag with RefreshControls, so
 * values loaded by code are not written back as if the user had edited them. OnOkClicked refuses
 * to close unless at least one timing point exists.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using osu.Audio;

internal partial class AiModSettingsForm : BaseForm
{
	/// <summary>
	/// Reads currentPoint, copiedItems, anchorPoint and lastPoint, so LoadSelectedObjects must run
	/// first. With no current point the tabs, inherit box and remove button are disabled and
	/// nothing else is touched. isUpdating stays set for the whole refresh so handlers that check
	/// it ignore the changes made here.
	/// </summary>
	private void RefreshControls(bool suspendDrawing = true)
	{
		isLoaded = false;
		if (currentPoint == null)
		{
			mainTabs.Enabled = false;
			inheritCheckBox.Enabled = false;
			removeButton.Enabled = false;
			return;
		}
		mainTabs.Enabled = true;
		inheritCheckBox.Enabled = true;
		removeButton.Enabled = true;
		if (suspendDrawing)
		{
			BaseForm.BeginControlUpdate(mainTabs);
		}
		isUpdating = true;
		bool multipleSelected = copiedItems.Count > 1;
		bool timingSelected;
		if (multipleSelected)
		{
			// The tab being shown is inserted at index 0 and the others are removed. If the first
			// tab was selected before, index 0 is selected again so the new page is the one
			// displayed.
			bool firstTabSelected = mainTabs.SelectedIndex == 0;
			if (!mainTabs.TabPages.Contains(trackTab))
			{
				mainTabs.TabPages.Insert(0, trackTab);
			}
			if (firstTabSelected)
			{
				mainTabs.SelectedIndex = 0;
			}
			mainTabs.TabPages.Remove(timingTab);
			mainTabs.TabPages.Remove(audioTab);
			timingSelected = false;
		}
		else
		{
			timingSelected = currentPoint.TimingChange;
			if (timingSelected)
			{
				bool firstTabSelected = mainTabs.SelectedIndex == 0;
				if (!mainTabs.TabPages.Contains(timingTab))
				{
					mainTabs.TabPages.Insert(0, timingTab);
				}
				if (firstTabSelected)
				{
					mainTabs.SelectedIndex = 0;
				}
				mainTabs.TabPages.Remove(audioTab);
				mainTabs.TabPages.Remove(trackTab);
			}
			else
			{
				bool firstTabSelected = mainTabs.SelectedIndex == 0;
				if (!mainTabs.TabPages.Contains(audioTab))
				{
					mainTabs.TabPages.Insert(0, audioTab);
				}
				if (firstTabSelected)
				{
					mainTabs.SelectedIndex = 0;
				}
				mainTabs.TabPages.Remove(timingTab);
				mainTabs.TabPages.Remove(trackTab);
			}
		}
		if (multipleSelected)
		{
			// In a multi-selection the step controls depend on anchorPoint (the first selected
			// timing point) and the speed controls on lastPoint (the first selected non-timing
			// point). Each group is disabled when its point is missing.
			nudgeSpin.Value = decimal.Zero;
			bool hasTimingAnchor = anchorPoint != null;
			bool hasInheritedPoint = lastPoint != null;
			stepGroup.Enabled = hasTimingAnchor;
			stepRadioC.Enabled = hasTimingAnchor;
			quadrupleMeterRadio.Enabled = hasTimingAnchor;
			customMeterRadio.Enabled = hasTimingAnchor;
			meterSpin.Enabled = hasTimingAnchor;
			scaleGroup.Enabled = hasInheritedPoint;
			scaleRadioD.Enabled = hasInheritedPoint;
			scaleRadioC.Enabled = hasInheritedPoint;
			scaleRadioB.Enabled = hasInheritedPoint;
			customVelocityRadio.Enabled = hasInheritedPoint;
			scaleInput.Enabled = hasInheritedPoint;
			if (hasTimingAnchor)
			{
				// Only timing points are compared: non-timing points pass through !p.TimingChange.
				// If any timing point differs from the anchor's signature, all radios are cleared
				// instead of showing a value.
				if (copiedItems.TrueForAll((TimingPoint p) => !p.TimingChange || p.TimeSignature == anchorPoint.TimeSignature))
				{
					ApplyRepeatModeControls(anchorPoint.TimeSignature, stepRadioC, quadrupleMeterRadio, customMeterRadio, meterSpin);
				}
				else
				{
					ResetRepeatControls(stepRadioC, quadrupleMeterRadio, customMeterRadio, meterSpin);
				}
			}
			if (hasInheritedPoint)
			{
				if (copiedItems.TrueForAll(IsCompatibleWithSecondary))
				{
					ApplySpeedPresetState(lastPoint.BeatLength, scaleRadioD, scaleRadioC, scaleRadioB, customVelocityRadio, scaleInput);
				}
				else
				{
					ResetSpeedControls(scaleRadioD, scaleRadioC, scaleRadioB, customVelocityRadio, scaleInput);
				}
			}
		}
		else if (timingSelected)
		{
			// Values are clamped into each spin's Minimum..Maximum, because assigning an
			// out-of-range Value to a NumericUpDown throws.
			offsetSpin.Value = ClampToDecimalRange(currentPoint.Offset, offsetSpin.Minimum, offsetSpin.Maximum);
			bpmSpin.Value = ClampToDecimalRange(currentPoint.Bpm, bpmSpin.Minimum, bpmSpin.Maximum);
			ApplyRepeatModeControls(currentPoint.TimeSignature, bpmRadioThird, bpmRadioSecond, bpmRadioFirst, bpmInput);
		}
		else
		{
			offsetIntSpin.Value = ClampToDecimalRange(currentPoint.Offset, offsetIntSpin.Minimum, offsetIntSpin.Maximum);
			ApplySpeedPresetState(currentPoint.BeatLength, offsetRadioD, offsetRadioC, offsetRadioB, offsetRadioA, offsetInput);
		}
		if (copiedItems.TrueForAll(HasSameKeyAsReference))
		{
			try
			{
				// Sample set names that are not among the list items leave the list with no
				// selection.
				audioList.SelectedItem = currentPoint.SampleSet.ToString();
			}
			catch (Exception ex)
			{
				audioList.SelectedItems.Clear();
			}
		}
		else
		{
			audioList.SelectedItems.Clear();
		}
		if (copiedItems.TrueForAll(HasSameLaneAsReference))
		{
			defaultSampleRadio.Checked = (currentPoint.CustomSamples == SkinChoice.Default);
			customSampleRadio.Checked = (currentPoint.CustomSamples == SkinChoice.Custom1);
			// Values of 2 or more mean a numbered sample set. The spin is clamped to 2..100, so a
			// value of 0 shows 2 and a value of 150 shows 100.
			numberedSampleRadio.Checked = ((int)currentPoint.CustomSamples >= 2);
			customSampleSpin.Value = (decimal)Math.Max(2, Math.Min((int)currentPoint.CustomSamples, 100));
		}
		else
		{
			defaultSampleRadio.Checked = false;
			customSampleRadio.Checked = false;
			numberedSampleRadio.Checked = false;
		}
		// The track bar is limited to 5..100, but shiftInput receives the raw volume.
		volumeTrackBar.Value = Math.Min(100, Math.Max(5, currentPoint.Volume));
		shiftInput.Value = (decimal)currentPoint.Volume;
		if (copiedItems.TrueForAll((TimingPoint p) => p.KiaiMode == currentPoint.KiaiMode))
		{
			// A uniform selection shows a plain checked or unchecked box, and a mixed one shows
			// Indeterminate.
			flagCheckA.CheckState = (currentPoint.KiaiMode ? CheckState.Checked : CheckState.Unchecked);
			flagCheckA.ThreeState = false;
		}
		else
		{
			flagCheckA.CheckState = CheckState.Indeterminate;
		}
		// The box is disabled only when it is unchecked and the selection is a single item for
		// which IsFirstItem is true. Any checked or indeterminate state, or a selection of several
		// items, leaves it enabled.
		flagCheckA.Enabled = (flagCheckA.CheckState != CheckState.Unchecked || (copiedItems.Count == 1 && !IsFirstItem(copiedItems[0])) || copiedItems.Count > 1);
		// Bit 8 of EffectFlags backs this box. It is enabled only if the selection has at least
		// one timing point, and shows Indeterminate when that bit differs across the selected
		// points.
		autoScrollCheck.Enabled = copiedItems.Exists((TimingPoint p) => p.TimingChange);
		if (copiedItems.TrueForAll((TimingPoint p) => ((int)p.EffectFlags & 8) == ((int)currentPoint.EffectFlags & 8)))
		{
			autoScrollCheck.CheckState = ((((int)currentPoint.EffectFlags & 8) > 0) ? CheckState.Checked : CheckState.Unchecked);
			autoScrollCheck.ThreeState = false;
		}
		else
		{
			autoScrollCheck.CheckState = CheckState.Indeterminate;
		}
		if (copiedItems.TrueForAll(HasSameHvpAsReference))
		{
			// The box is checked for inherited (non-timing) points.
			inheritCheckBox.CheckState = (currentPoint.TimingChange ? CheckState.Unchecked : CheckState.Checked);
			inheritCheckBox.ThreeState = false;
		}
		else
		{
			inheritCheckBox.CheckState = CheckState.Indeterminate;
		}
		isUpdating = false;
		if (suspendDrawing)
		{
			BaseForm.EndControlUpdate(mainTabs);
		}
	}

	/// <summary>
	/// NaN and negative infinity map to min and positive infinity to max. Finite values are clamped
	/// as doubles and then converted, so 1e30 with max 999999 gives 999999.
	/// </summary>
	private decimal ClampToDecimalRange(double value, decimal min, decimal max) => (value != value) ? min : ((value == double.NegativeInfinity) ? min : ((value != double.PositiveInfinity) ? ((decimal)Math.Min((double)max, Math.Max((double)min, value))) : max));

	/// <summary>
	/// Clamps index into 0..count-1, so -3 becomes 0 and 50 in a 10-item list becomes 9. An empty
	/// list returns without doing anything.
	/// </summary>
	private void EnsureItemVisible(int index)
	{
		int count = pointList.Items.Count;
		if (count == 0)
		{
			return;
		}
		if (index < 0)
		{
			index = 0;
		}
		if (index >= count)
		{
			index = count - 1;
		}
		try
		{
			pointList.EnsureVisible(index);
		}
		catch (ArgumentOutOfRangeException)
		{
		}
	}

	private void EnsureLastAndItemVisible(int index)
	{
		int count = pointList.Items.Count;
		if (count == 0)
		{
			return;
		}
		if (index < 0)
		{
			index = 0;
		}
		if (index >= count)
		{
			index = count - 1;
		}
		try
		{
			// Scrolling to the last item first means the scroll back to index always approaches
			// from below.
			pointList.EnsureVisible(count - 1);
			pointList.EnsureVisible(index);
		}
		catch (ArgumentOutOfRangeException)
		{
		}
	}

	/// <summary>
	/// Matches beatLength exactly against the three presets. Anything else checks the custom radio
	/// and enables customInput.
	/// </summary>
	private void ApplySpeedPresetState(double beatLength, RadioButton threeQuarterRadio, RadioButton normalRadio, RadioButton oneAndHalfRadio, RadioButton customRadio, NumericUpDown customInput)
	{
		threeQuarterRadio.Checked = (beatLength == -133.333333333333);
		normalRadio.Checked = (beatLength == -100);
		oneAndHalfRadio.Checked = (beatLength == NegativeBeatSmall);
		customRadio.Checked = (beatLength != -133.333333333333 && beatLength != -100 && beatLength != NegativeBeatSmall);
		customInput.Enabled = customRadio.Checked;
		// The multiplier is -100 / beatLength, so -100 gives 1.0 and -133.333333333333 gives 0.75.
		// The input's normal 0.5..2.0 range is widened to include it, so beatLength -25 gives 4.0
		// and a maximum of 4.0.
		decimal multiplier = (decimal)(-100 / beatLength);
		customInput.Minimum = Math.Min(new decimal(5, 0, 0, false, 1), multiplier);
		customInput.Maximum = Math.Max(new decimal(20, 0, 0, false, 1), multiplier);
		customInput.Value = multiplier;
	}

	private void ResetSpeedControls(RadioButton threeQuarterRadio, RadioButton normalRadio, RadioButton oneAndHalfRadio, RadioButton customRadio, NumericUpDown customInput)
	{
		threeQuarterRadio.Checked = false;
		normalRadio.Checked = false;
		oneAndHalfRadio.Checked = false;
		customRadio.Checked = false;
		customInput.Enabled = false;
		// Clears every preset and resets the input to 1.0 within 0.5..2.0, for selections whose
		// speeds differ.
		customInput.Minimum = new decimal(5, 0, 0, false, 1);
		customInput.Maximum = new decimal(20, 0, 0, false, 1);
		customInput.Value = new decimal(10, 0, 0, false, 1);
	}

	private void ApplyRepeatModeControls(TimeSignature signature, RadioButton tripleRadio, RadioButton quadrupleRadio, RadioButton customRadio, NumericUpDown customInput)
	{
		// meter stays 5 for the two simple signatures, so the custom input shows 5 while disabled.
		// Any other signature uses its numeric value and widens the 5..7 range to include it, so a
		// value of 9 gives a range of 5..9.
		int meter = 5;
		switch (signature)
		{
		case TimeSignature.SimpleTriple:
			tripleRadio.Checked = true;
			quadrupleRadio.Checked = false;
			customRadio.Checked = false;
			customInput.Enabled = false;
			break;
		case TimeSignature.SimpleQuadruple:
			quadrupleRadio.Checked = true;
			tripleRadio.Checked = false;
			customRadio.Checked = false;
			customInput.Enabled = false;
			break;
		default:
			meter = (int)signature;
			customRadio.Checked = true;
			customInput.Enabled = true;
			tripleRadio.Checked = false;
			quadrupleRadio.Checked = false;
			break;
		}
		customInput.Minimum = Math.Min(5, meter);
		customInput.Maximum = Math.Max(7, meter);
		customInput.Value = meter;
	}

	private void ResetRepeatControls(RadioButton tripleRadio, RadioButton quadrupleRadio, RadioButton customRadio, NumericUpDown customInput)
	{
		tripleRadio.Checked = false;
		quadrupleRadio.Checked = false;
		customRadio.Checked = false;
		customInput.Enabled = false;
		customInput.Minimum = new decimal(5);
		customInput.Maximum = new decimal(7);
		customInput.Value = new decimal(5);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private ListViewItem CreateListItem(TimingPoint point)
	{
		if (point.TimingChange)
		{
			// Rows have six columns. The offset is split as minutes = offset / 60000, seconds =
			// offset % 60000 / 1000 and milliseconds = offset % 1000, so 125432 gives 2, 5 and
			// 432. Image index 0 marks timing points and 1 marks inherited points.
			return new ListViewItem(new string[6]
			{
				string.Format(Module1.ry<string>(34998825), (int)point.Offset / 60000, (int)point.Offset % 60000 / 1000, (int)point.Offset % 1000),
				point.Bpm.ToString(Module1.ry<string>(-871048439)),
				((int)point.TimeSignature).ToString() + Module1.rw<string>(-996856514),
				GetSampleSetName(point) + (((int)point.CustomSamples > 0) ? (Module1.rz<string>(-1352443254) + (int)point.CustomSamples) : ""),
				point.Volume + Module1.sa<string>(-657961468),
				point.KiaiMode ? Module1.rw<string>(-45680454) : ""
			}, 0);
		}
		// Inherited rows show the -100 / BeatLength multiplier in place of the BPM and leave the
		// signature column empty.
		return new ListViewItem(new string[6]
		{
			string.Format(Module1.rz<string>(2056674950), (int)point.Offset / 60000, (int)point.Offset % 60000 / 1000, (int)point.Offset % 1000),
			Module1.rx<string>(-1316842043) + (-100 / point.BeatLength).ToString(Module1.sa<string>(-723641059)),
			"",
			GetSampleSetName(point) + (((int)point.CustomSamples > 0) ? (Module1.ry<string>(128090933) + (int)point.CustomSamples) : ""),
			point.Volume + Module1.rw<string>(1244600579),
			point.KiaiMode ? Module1.rz<string>(-1389954972) : ""
		}, 1);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private string GetSampleSetName(TimingPoint point)
	{
		// Four sample sets have their own labels, and any other value gets the default label.
		switch (point.SampleSet)
		{
		case SampleSet.Normal:
			return Module1.ry<string>(-376593297);
		case SampleSet.Soft:
			return Module1.rx<string>(-81030059);
		case SampleSet.Drum:
			return Module1.rw<string>(-350926310);
		case SampleSet.User:
			return Module1.ry<string>(-275656451);
		default:
			return Module1.ry<string>(315150822);
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnOkClicked(object sender, EventArgs e)
	{
		// DistributeItems runs before the check, so the check sees the points as they stand after
		// it runs.
		DistributeItems(true, true);
		bool hasTimingPoint = false;
		foreach (TimingPoint point in points)
		{
			if (point.TimingChange)
			{
				hasTimingPoint = true;
				break;
			}
		}
		if (!hasTimingPoint)
		{
			MessageBox.Show(Module1.rz<string>(-639720612), Module1.rw<string>(-1077518536), MessageBoxButtons.OK);
			// Setting DialogResult to None keeps the dialog open after the message.
			base.DialogResult = DialogResult.None;
		}
		else
		{
			// ApplyChanges is queued on GameHost.Scheduler rather than called directly, and then
			// the form closes.
			GameHost.Scheduler.Add(ApplyChanges);
			Close();
		}
	}

	private void OnCancelClicked(object sender, EventArgs e)
	{
		Close();
	}

	private void OnItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
	{
	}

	private void LoadSelectedObjects()
	{
		// Rebuilt on every call in the order of SelectedIndices, and currentPoint becomes the
		// first selected point. The null checks make anchorPoint the first timing point and
		// lastPoint the first non-timing point, so later matches are ignored.
		copiedItems = new List<TimingPoint>();
		anchorPoint = null;
		lastPoint = null;
		if (pointList.SelectedIndices.Count == 0)
		{
			currentPoint = null;
			return;
		}
		foreach (int selectedIndex in pointList.SelectedIndices)
		{
			copiedItems.Add(points[selectedIndex]);
			if (anchorPoint == null || lastPoint == null)
			{
				if (points[selectedIndex].TimingChange)
				{
					if (anchorPoint == null)
					{
						anchorPoint = points[selectedIndex];
					}
				}
				else if (lastPoint == null)
				{
					lastPoint = points[selectedIndex];
				}
			}
		}
		currentPoint = copiedItems[0];
	}

	private void OnTripleRepeatChecked(object sender, EventArgs e)
	{
		// CheckedChanged also fires when a radio becomes unchecked, so each handler acts only for
		// its own radio's checked state. The sibling radios are then cleared here.
		if (!isUpdating && bpmRadioThird.Checked)
		{
			bpmRadioSecond.Checked = false;
			bpmRadioFirst.Checked = false;
			bpmInput.Enabled = false;
			bpmInput.Value = new decimal(5);
			currentPoint.TimeSignature = TimeSignature.SimpleTriple;
			RefreshSelectedRows();
		}
	}

	private void OnQuadrupleRepeatChecked(object sender, EventArgs e)
	{
		if (!isUpdating && bpmRadioSecond.Checked)
		{
			bpmRadioThird.Checked = false;
			bpmRadioFirst.Checked = false;
			bpmInput.Enabled = false;
			bpmInput.Value = new decimal(5);
			currentPoint.TimeSignature = TimeSignature.SimpleQuadruple;
			RefreshSelectedRows();
		}
	}

	private void OnCustomRepeatChecked(object sender, EventArgs e)
	{
		if (!isUpdating && bpmRadioFirst.Checked)
		{
			bpmRadioThird.Checked = false;
			bpmRadioSecond.Checked = false;
			bpmInput.Enabled = true;
			// The signature is cast straight from the spin's integer value, so a value of 6 stores
			// the signature whose numeric value is 6.
			currentPoint.TimeSignature = (TimeSignature)(int)bpmInput.Value;
			RefreshSelectedRows();
		}
	}

	private void OnCustomRepeatValueChanged(object sender, EventArgs e)
	{
		if (!isUpdating)
		{
			currentPoint.TimeSignature = (TimeSignature)(int)bpmInput.Value;
			RefreshSelectedRows();
		}
	}

	private void OnThreeQuarterSpeedChecked(object sender, EventArgs e)
	{
		if (!isUpdating && offsetRadioD.Checked)
		{
			offsetRadioC.Checked = false;
			offsetRadioB.Checked = false;
			offsetRadioA.Checked = false;
			offsetInput.Enabled = false;
			offsetInput.Value = 0.750000000000002m;
			// The exact preset value is written after the input is set, so it is what currentPoint
			// ends up with.
			currentPoint.BeatLength = -133.333333333333;
			RefreshSelectedRows();
		}
	}

	private void OnNormalSpeedChecked(object sender, EventArgs e)
	{
		if (!isUpdating && offsetRadioC.Checked)
		{
			offsetRadioD.Checked = false;
			offsetRadioB.Checked = false;
			offsetRadioA.Checked = false;
			offsetInput.Enabled = false;
			// Setting the input inside the isUpdating guard keeps any value-changed handler that
			// checks the flag from writing a BeatLength computed from the spin. The exact value is
			// assigned afterwards.
			isUpdating = true;
			offsetInput.Value = new decimal(10, 0, 0, false, 1);
			isUpdating = false;
			currentPoint.BeatLength = -100.0;
			RefreshSelectedRows();
		}
	}

	private void OnOneAndHalfSpeedChecked(object sender, EventArgs e)
	{
		if (!isUpdating && offsetRadioB.Checked)
		{
			offsetRadioD.Checked = false;
			offsetRadioC.Checked = false;
			offsetRadioA.Checked = false;
			offsetInput.Enabled = false;
			isUpdating = true;
			offsetInput.Value = new decimal(15, 0, 0, false, 1);
			isUpdating = false;
			currentPoint.BeatLength = NegativeBeatSmall;
			RefreshSelectedRows();
		}
	}

	private void OnCustomSpeedChecked(object sender, EventArgs e)
	{
		if (!isUpdating && offsetRadioA.Checked)
		{
			offsetRadioD.Checked = false;
			offsetRadioC.Checked = false;
			offsetRadioB.Checked = false;
			// Only enables the input, and BeatLength keeps its value until the custom value
			// changes.
			offsetInput.Enabled = true;
			RefreshSelectedRows();
		}
	}

	private void OnCustomSpeedValueChanged(object sender, EventArgs e)
	{
		if (!isUpdating)
		{
			// Converts the multiplier back into a beat length: 1.25 gives -80 and 0.5 gives -200.
			currentPoint.BeatLength = (double)(-100m / offsetInput.Value);
			RefreshSelectedRows();
		}
	}

	private void OnTripleRepeatAllChecked(object sender, EventArgs e)
	{
		if (!isUpdating && stepRadioC.Checked)
		{
			quadrupleMeterRadio.Checked = false;
			customMeterRadio.Checked = false;
			meterSpin.Enabled = false;
			isUpdating = true;
			meterSpin.Value = new decimal(5);
			isUpdating = false;
			// Unlike the single-point handlers, this one applies to every selected point,
			// including non-timing ones.
			foreach (TimingPoint point in copiedItems)
			{
				point.TimeSignature = TimeSignature.SimpleTriple;
			}
			RefreshSelectedRows();
		}
	}
}
