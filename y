<?xml version="1.0" encoding="utf-8"?>
<TilingCorrections>
  <Correction Mode="Tem" Camera="Ceta" Magnification="2500" ProbeMode="Microprobe" Range="High" Scale="0.997" Angle="-0.0020943951023931952" />
  <Correction Mode="Tem" Camera="Ceta" Magnification="8000" ProbeMode="Microprobe" Range="High" Scale="1.012" Angle="0.006108652381980153" />
  <Correction Mode="Eftem" Camera="BioQuantum" Magnification="6000" ProbeMode="Nanoprobe" Range="High" Scale="1.004" Angle="0.003490658503988659" />
</TilingCorrections>