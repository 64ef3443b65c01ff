/*
 * Event handlers for a point-editing panel that write control values into timing points and keep
 * the list view in step. Most property handlers write the new value into every point in
 * copiedItems, the current selection, and then call RefreshSelectedRows to redraw those rows.
 * Offset edits change currentPoint, or the whole selection for a nudge, and then call
 * BZZXCopBQLIDN_gRubtskPI. The shared SuppressControlEvents flag is raised around programmatic
 * control changes, so the handlers those changes trigger return early instead of writing values
 * back. The add, remove and preset handlers change the points collection, rebuild the list,
 * restore a selection and reload the editing controls.
 */
using System;
using System.Windows.Forms;
using osu.Audio;
using osu.GameplayElements.HitObjects;

internal partial class AiModSettingsForm : BaseForm
{
    private void OnQuadrupleMeterChecked(
      object sender,
      EventArgs e)
    {
      if (this.SuppressControlEvents)
        return;
      if (this.quadrupleMeterRadio.Checked)
      {
        // Unchecking the sibling radios fires their handlers, but each of them acts only when its
        // own radio is checked, so they do nothing here.
        this.stepRadioC.Checked = false;
        this.customMeterRadio.Checked = false;
        this.meterSpin.Enabled = false;
        // The spin is set under suppression so OnMeterSpinChanged returns early instead of casting
        // the spin value onto the points as well.
        this.SuppressControlEvents = true;
        this.meterSpin.Value = new Decimal(5);
        this.SuppressControlEvents = false;
        foreach (TimingPoint point in this.copiedItems)
          point.TimeSignature = TimeSignature.SimpleQuadruple;
        this.RefreshSelectedRows();
      }
    }

    /// <summary>
    /// This only unlocks the meter spin; the points keep their meter until the spin changes and
    /// OnMeterSpinChanged applies its value.
    /// </summary>
    private void OnCustomMeterChecked(object sender, EventArgs e)
    {
      if (this.SuppressControlEvents)
        return;
      if (this.customMeterRadio.Checked)
      {
        this.stepRadioC.Checked = false;
        this.quadrupleMeterRadio.Checked = false;
        this.meterSpin.Enabled = true;
        this.RefreshSelectedRows();
      }
    }

    private void OnMeterSpinChanged(object sender, EventArgs e)
    {
      if (this.SuppressControlEvents)
        return;
      foreach (TimingPoint point in this.copiedItems)
        point.TimeSignature = (TimeSignature) (int) this.meterSpin.Value;
      this.RefreshSelectedRows();
    }

    private void OnVelocityMinus133Checked(
      object sender,
      EventArgs e)
    {
      if (this.SuppressControlEvents)
        return;
      if (this.scaleRadioD.Checked)
      {
        this.scaleRadioC.Checked = false;
        this.scaleRadioB.Checked = false;
        this.customVelocityRadio.Checked = false;
        this.scaleInput.Enabled = false;
        this.SuppressControlEvents = true;
        this.scaleInput.Value = new Decimal(-74129406, 174622, 0, false, (byte) 15);
        this.SuppressControlEvents = false;
        // Only inherited points (TimingChange false) get the negative beat length; timing points
        // keep their real one. -133.33 is what OnVelocitySpinChanged computes for a scale of 0.75
        // (-100 / 0.75).
        foreach (TimingPoint point in this.copiedItems)
        {
          if (!point.TimingChange)
            point.BeatLength = -133.333333333333;
        }
        this.RefreshSelectedRows();
      }
    }

    private void OnVelocityMinus100Checked(object sender, EventArgs e)
    {
      if (this.SuppressControlEvents)
        return;
      if (this.scaleRadioC.Checked)
      {
        this.scaleRadioD.Checked = false;
        this.scaleRadioB.Checked = false;
        this.customVelocityRadio.Checked = false;
        this.scaleInput.Enabled = false;
        this.SuppressControlEvents = true;
        // Decimal(10, 0, 0, false, 1) is 10 scaled by one decimal place, i.e. 1.0, which matches
        // -100 / 1.0 = -100 written below.
        this.scaleInput.Value = new Decimal(10, 0, 0, false, (byte) 1);
        this.SuppressControlEvents = false;
        foreach (TimingPoint point in this.copiedItems)
        {
          if (!point.TimingChange)
            point.BeatLength = -100.0;
        }
        this.RefreshSelectedRows();
      }
    }

    private void OnVelocityMinus66Checked(object sender, EventArgs e)
    {
      if (this.SuppressControlEvents)
        return;
      if (this.scaleRadioB.Checked)
      {
        this.scaleRadioD.Checked = false;
        this.scaleRadioC.Checked = false;
        this.customVelocityRadio.Checked = false;
        this.scaleInput.Enabled = false;
        this.SuppressControlEvents = true;
        // The spin shows 1.5, and inherited points get NegativeBeatSmall rather than a value
        // computed from the spin.
        this.scaleInput.Value = new Decimal(15, 0, 0, false, (byte) 1);
        this.SuppressControlEvents = false;
        foreach (TimingPoint point in this.copiedItems)
        {
          if (!point.TimingChange)
            point.BeatLength = AiModSettingsForm.NegativeBeatSmall;
        }
        this.RefreshSelectedRows();
      }
    }

    /// <summary>
    /// Like OnCustomMeterChecked, this only unlocks the spin; OnVelocitySpinChanged writes the
    /// values when the scale changes.
    /// </summary>
    private void OnCustomVelocityChecked(object sender, EventArgs e)
    {
      if (this.SuppressControlEvents)
        return;
      if (this.customVelocityRadio.Checked)
      {
        this.scaleRadioD.Checked = false;
        this.scaleRadioC.Checked = false;
        this.scaleRadioB.Checked = false;
        this.scaleInput.Enabled = true;
        this.RefreshSelectedRows();
      }
    }

    private void OnVelocitySpinChanged(object sender, EventArgs e)
    {
      if (this.SuppressControlEvents)
        return;
      foreach (TimingPoint point in this.copiedItems)
      {
        if (!point.TimingChange)
          point.BeatLength = (double) (new Decimal(-100) / this.scaleInput.Value);
      }
      this.RefreshSelectedRows();
    }

    private void OnDefaultSampleChecked(object sender, EventArgs e)
    {
      if (this.SuppressControlEvents)
        return;
      if (this.defaultSampleRadio.Checked)
      {
        this.customSampleRadio.Checked = false;
        this.numberedSampleRadio.Checked = false;
        // Default and Custom1 are fixed choices; only the numbered option reads customSampleSpin.
        foreach (TimingPoint point in this.copiedItems)
          point.CustomSamples = SkinChoice.Default;
        this.RefreshSelectedRows();
      }
    }

    private void OnCustomSampleChecked(
      object sender,
      EventArgs e)
    {
      if (this.SuppressControlEvents)
        return;
      if (this.customSampleRadio.Checked)
      {
        this.defaultSampleRadio.Checked = false;
        this.numberedSampleRadio.Checked = false;
        foreach (TimingPoint point in this.copiedItems)
          point.CustomSamples = SkinChoice.Custom1;
        this.RefreshSelectedRows();
      }
    }

    private void OnNumberedSampleChecked(
      object sender,
      EventArgs e)
    {
      if (this.SuppressControlEvents)
        return;
      if (this.numberedSampleRadio.Checked)
      {
        this.defaultSampleRadio.Checked = false;
        this.customSampleRadio.Checked = false;
        foreach (TimingPoint point in this.copiedItems)
          point.CustomSamples = (SkinChoice) (int) this.customSampleSpin.Value;
        this.RefreshSelectedRows();
      }
    }

    private void OnNumberedSampleChanged(object sender, EventArgs e)
    {
      // This handler is gated on the numbered radio rather than SuppressControlEvents, so changing
      // the number while default or custom is chosen leaves the points unchanged.
      if (!this.numberedSampleRadio.Checked)
        return;
      foreach (TimingPoint point in this.copiedItems)
        point.CustomSamples = (SkinChoice) (int) this.customSampleSpin.Value;
      this.RefreshSelectedRows();
    }

    private void OnVolumeTrackScrolled(object sender, EventArgs e)
    {
      if (this.SuppressControlEvents)
        return;
      // The track bar and shiftInput mirror each other; the spin is updated under suppression so
      // OnVolumeSpinChanged does not run and write the same value back.
      this.SuppressControlEvents = true;
      this.shiftInput.Value = (Decimal) this.volumeTrackBar.Value;
      this.SuppressControlEvents = false;
      foreach (TimingPoint point in this.copiedItems)
        point.Volume = this.volumeTrackBar.Value;
      this.RefreshSelectedRows();
    }

    private void OnVolumeSpinChanged(object sender, EventArgs e)
    {
      if (this.SuppressControlEvents)
        return;
      this.SuppressControlEvents = true;
      // Typed values are clamped to 5..100 before being mirrored to the track bar, e.g. 3 becomes
      // 5 and 120 becomes 100; the TrackBar would reject a value outside its own range.
      this.shiftInput.Value = Math.Min(new Decimal(100), Math.Max(new Decimal(5), this.shiftInput.Value));
      this.volumeTrackBar.Value = (int) this.shiftInput.Value;
      this.SuppressControlEvents = false;
      foreach (TimingPoint point in this.copiedItems)
        point.Volume = (int) this.shiftInput.Value;
      this.RefreshSelectedRows();
    }

    private void OnBpmSpinChanged(
      object sender,
      EventArgs e)
    {
      if (this.SuppressControlEvents)
        return;
      // Beat length in ms is 60000 / BPM, e.g. 120 BPM gives 500. Only currentPoint changes, not
      // the rest of the selection.
      this.currentPoint.BeatLength = 60000.0 / (double) this.bpmSpin.Value;
      this.RefreshSelectedRows();
    }

    private void OnOffsetSpinChanged(object sender, EventArgs e)
    {
      if (this.SuppressControlEvents)
        return;
      this.currentPoint.Offset = (double) this.offsetSpin.Value;
      this.BZZXCopBQLIDN_gRubtskPI();
    }

    private void OnOffsetSpinValidated(
      object sender,
      EventArgs e)
    {
      // On validation the typed offset is replaced by the current audio time, floored at 0, and
      // the spin is set to match; a clock reading of -200 becomes 0.
      this.currentPoint.Offset = Clock<int>.Read(AudioEngine.CurrentTime) < 0 ? 0 : Clock<int>.Read(AudioEngine.CurrentTime);
      this.offsetSpin.Value = (Decimal) this.currentPoint.Offset;
      this.BZZXCopBQLIDN_gRubtskPI();
    }

    private void OnOffsetIntSpinChanged(object sender, EventArgs e)
    {
      if (this.SuppressControlEvents)
        return;
      this.currentPoint.Offset = (double) this.offsetIntSpin.Value;
      this.BZZXCopBQLIDN_gRubtskPI();
    }

    private void OnOffsetIntSpinValidated(object sender, EventArgs e)
    {
      // Same as OnOffsetSpinValidated but without the floor, so a negative audio time is kept as
      // the offset.
      this.currentPoint.Offset = Clock<int>.Read(AudioEngine.CurrentTime);
      this.offsetIntSpin.Value = (Decimal) this.currentPoint.Offset;
      this.BZZXCopBQLIDN_gRubtskPI();
    }

    private void OnNudgeClicked(object sender, EventArgs e)
    {
      foreach (TimingPoint point in this.copiedItems)
        point.Offset += (int) this.nudgeSpin.Value;
      this.nudgeSpin.Value = 0M;
      this.BZZXCopBQLIDN_gRubtskPI();
    }

    private void OnSampleSetSelected(object sender, EventArgs e)
    {
      if (this.SuppressControlEvents || this.audioList.SelectedItem == null)
        return;
      // The list shows SampleSet member names, so the selected text is parsed back into the enum;
      // Enum.Parse throws on text that is not a member name.
      SampleSet sampleSet = (SampleSet) Enum.Parse(typeof (SampleSet), this.audioList.SelectedItem.ToString());
      foreach (TimingPoint point in this.copiedItems)
        point.SampleSet = sampleSet;
      this.RefreshSelectedRows();
    }

    private void OnHelpLinkClicked(
      object sender,
      LinkLabelLinkClickedEventArgs e)
    {
      GameHost.OpenUrl(EndpointUrls.MatchUrl);
    }

    private void OnNormalSoundClicked(
      object sender,
      EventArgs e)
    {
      // Previews a normal hit sound with the current point's sample set, custom sample and volume;
      // the three handlers below differ only in the sound type.
      AudioEngine.PlayHitSound(new HitSoundInfo(HitObjectSoundType.Normal, this.currentPoint.SampleSet, this.currentPoint.CustomSamples, this.currentPoint.Volume), 0.0f, false);
    }

    private void OnWhistleSoundClicked(
      object sender,
      EventArgs e)
    {
      AudioEngine.PlayHitSound(new HitSoundInfo(HitObjectSoundType.Whistle, this.currentPoint.SampleSet, this.currentPoint.CustomSamples, this.currentPoint.Volume), 0.0f, false);
    }

    private void OnFinishSoundClicked(object sender, EventArgs e)
    {
      AudioEngine.PlayHitSound(new HitSoundInfo(HitObjectSoundType.Finish, this.currentPoint.SampleSet, this.currentPoint.CustomSamples, this.currentPoint.Volume), 0.0f, false);
    }

    private void OnClapSoundClicked(object sender, EventArgs e)
    {
      AudioEngine.PlayHitSound(new HitSoundInfo(HitObjectSoundType.Clap, this.currentPoint.SampleSet, this.currentPoint.CustomSamples, this.currentPoint.Volume), 0.0f, false);
    }

    private void OnKiaiCheckChanged(object sender, EventArgs e)
    {
      if (this.SuppressControlEvents)
        return;
      // flag is true only on the first pass, so at most the first point in the selection is
      // skipped, and only when IsFirstItem accepts it; every later point takes the checkbox state.
      bool flag = true;
      foreach (TimingPoint point in this.copiedItems)
      {
        if (flag && this.IsFirstItem(point))
        {
          flag = false;
        }
        else
        {
          flag = false;
          point.KiaiMode = this.flagCheckA.Checked;
        }
      }
      // With ThreeState off after the write, later clicks cycle only between checked and
      // unchecked.
      this.flagCheckA.ThreeState = false;
      this.RefreshSelectedRows();
    }

    private void OnInheritCheckChanged(object sender, EventArgs e)
    {
      if (this.SuppressControlEvents || this.currentPoint == null)
        return;
      foreach (TimingPoint point in this.copiedItems)
      {
        if (this.inheritCheckBox.Checked)
        {
          point.TimingChange = false;
          // A newly inherited point starts at -100, the same value the -100 velocity preset
          // writes.
          point.BeatLength = -100.0;
        }
        else
        {
          // The beat length is looked up before TimingChange is set. While the point is still
          // inherited, the backward search skips it and finds the nearest earlier timing point;
          // setting the flag first would return the point's own negative value.
          point.BeatLength = this.FindInheritedBeatLength(point);
          point.TimingChange = true;
        }
      }
      this.inheritCheckBox.ThreeState = false;
      this.RefreshSelectedRows();
      // Timing and inherited points use different controls, so the panel is refreshed after the
      // type changes.
      this.RefreshControls(true);
    }

    private void OnAddPointClicked(
      object sender,
      EventArgs e)
    {
      // Tab index 1 adds a timing point; any other tab adds an inherited one.
      bool isTimingPoint = this.subTabs.SelectedIndex == 1;
      // The current scroll position is recorded before the list is rebuilt so the view can be
      // restored afterwards.
      int topIndex = this.pointList.Items.IndexOf(this.pointList.TopItem);
      TimingPoint point;
      if (this.pointList.SelectedIndices.Count > 0 && this.currentPoint != null)
      {
        double beatLength;
        // A new timing point takes the beat length of the nearest timing point at or before the
        // current one; an inherited point copies the current point's value, which may be a
        // negative velocity.
        if (isTimingPoint)
          beatLength = this.FindInheritedBeatLength(this.currentPoint);
        else
          beatLength = this.currentPoint.BeatLength;
        // When isDirty is set, the new point goes 100 ms after the current point (2500 becomes
        // 2600); otherwise it is placed at the audio clock.
        point = new TimingPoint(this.isDirty ? this.currentPoint.Offset + 100.0 : (double) Clock<int>.Read(AudioEngine.CurrentTime), beatLength, this.currentPoint.TimeSignature, this.currentPoint.SampleSet, this.currentPoint.CustomSamples, this.currentPoint.Volume, isTimingPoint, this.currentPoint.EffectFlags);
      }
      else
      {
        // With nothing selected the point starts at offset 0, with 500 for a timing point or -100
        // for an inherited one.
        point = new TimingPoint(0.0, isTimingPoint ? 500.0 : -100.0);
        point.TimingChange = isTimingPoint;
      }
      this.points.Add(point);
      // After sorting, the new point's row is found with IndexOf, because its position depends on
      // its offset.
      this.points.Sort();
      BaseForm.BeginControlUpdate(this.pointList);
      this.RebuildItems(false);
      // Selecting the row under suppression keeps flag-checking handlers quiet;
      // LoadSelectedObjects is then called once explicitly.
      this.SuppressControlEvents = true;
      int newIndex = this.points.IndexOf(point);
      this.pointList.SelectedIndices.Add(newIndex);
      this.SuppressControlEvents = false;
      this.EnsureLastAndItemVisible(topIndex);
      this.EnsureItemVisible(newIndex);
      this.pointList.Focus();
      BaseForm.EndControlUpdate(this.pointList);
      this.LoadSelectedObjects();
      this.RefreshControls(true);
      this.isDirty = true;
    }

    private void OnRemovePointClicked(object sender, EventArgs e)
    {
      if (this.pointList.SelectedIndices.Count == 0)
        return;
      // The row before the first selected one, floored at 0, is kept for reselection: removing row
      // 3 selects row 2, and removing row 0 selects the new row 0.
      int num = Math.Max(this.pointList.SelectedIndices[0] - 1, 0);
      foreach (TimingPoint point in this.copiedItems)
        this.points.Remove(point);
      BaseForm.BeginControlUpdate(this.pointList);
      this.SuppressControlEvents = true;
      foreach (ListViewItem listViewItem in this.pointList.Items)
      {
        if (listViewItem.Selected)
          this.pointList.Items.Remove(listViewItem);
      }
      this.SuppressControlEvents = false;
      this.ApplyStripedRows();
      // If that index is past the end, the last remaining point is selected instead; an empty list
      // gets no selection.
      if (num < this.points.Count)
        this.pointList.SelectedIndices.Add(num);
      else if (this.points.Count > 0)
        this.pointList.SelectedIndices.Add(this.points.Count - 1);
      BaseForm.EndControlUpdate(this.pointList);
      this.LoadSelectedObjects();
      this.RefreshControls(true);
      this.EnsureItemVisible(num);
      this.pointList.Focus();
      this.isDirty = true;
      BaseForm.EndControlUpdate(this.pointList);
    }

    private void OnPointEdited(
      object sender,
      EventArgs e)
    {
      // A selection change made by the user reloads the editing controls from the newly selected
      // points.
      if (this.SuppressControlEvents)
        return;
      this.LoadSelectedObjects();
      this.isDirty = true;
      this.isLoaded = true;
    }

    private double FindInheritedBeatLength(TimingPoint target)
    {
      // The search starts at target's own index, so a timing point returns its own beat length.
      // With no timing point at or before it, or with IndexOf returning -1 when target is not in
      // points, the result is 500.
      int num = this.points.IndexOf(target);
      for (int index = num; index >= 0; --index)
      {
        TimingPoint point = this.points[index];
        if (point.TimingChange)
          return point.BeatLength;
      }
      return 500.0;
    }

    private void OnPresetChanged(
      object sender,
      EventArgs e)
    {
      // Tab 0 passes (true, true), tab 1 (true, false) and tab 2 (false, true) to DistributeItems;
      // other indices skip distribution but still rebuild the list.
      switch (this.subTabs.SelectedIndex)
      {
        case 0:
          this.DistributeItems(true, true);
          break;
        case 1:
          this.DistributeItems(true, false);
          break;
        case 2:
          this.DistributeItems(false, true);
          break;
      }
      BaseForm.BeginControlUpdate(this.pointList);
      this.EnsureLastAndItemVisible(0);
      this.RebuildItems(false);
      // After the rebuild the first row is selected, if there is one, so the controls load a
      // point.
      if (this.pointList.Items.Count > 0)
        this.pointList.SelectedIndices.Add(0);
      this.LoadSelectedObjects();
      BaseForm.EndControlUpdate(this.pointList);
      this.RefreshControls(true);
      this.subTabs.Focus();
    }
}
