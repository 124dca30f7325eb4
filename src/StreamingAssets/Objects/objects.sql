-- The object database, as SQL text: ObjectsDB runs it into objects.db on first open. Tables are named after the
-- row classes that read them; positions are J2000, right ascension in hours, declination in degrees; radii of
-- solar-system bodies in scene units of 6400 km; star distances in parsecs.
BEGIN;

CREATE TABLE Star (id INTEGER PRIMARY KEY, name TEXT, ra REAL, dec REAL, magnitude REAL, bv REAL, distance REAL,
	constellation TEXT, spectralType TEXT, HR INTEGER, HIP INTEGER, HD INTEGER);
CREATE INDEX StarHR ON Star (HR);
CREATE INDEX StarHIP ON Star (HIP);
CREATE INDEX StarHD ON Star (HD);
-- The twenty brightest stars (ids are Hipparcos numbers).
INSERT INTO Star VALUES
	(32349, 'α', 6.752481, -16.716116, -1.46, 0.00, 2.64, 'CMa', 'A1V', 2491, 32349, 48915),
	(30438, 'α', 6.399197, -52.695661, -0.74, 0.15, 95.0, 'Car', 'A9II', 2326, 30438, 45348),
	(71683, 'α', 14.660140, -60.833975, -0.27, 0.71, 1.34, 'Cen', 'G2V', 5459, 71683, 128620),
	(69673, 'α', 14.261020, 19.182409, -0.05, 1.23, 11.26, 'Boo', 'K1.5III', 5340, 69673, 124897),
	(91262, 'α', 18.615649, 38.783689, 0.03, 0.00, 7.68, 'Lyr', 'A0V', 7001, 91262, 172167),
	(24608, 'α', 5.278155, 45.997991, 0.08, 0.80, 13.12, 'Aur', 'G3III', 1708, 24608, 34029),
	(24436, 'β', 5.242298, -8.201638, 0.13, -0.03, 264.0, 'Ori', 'B8Ia', 1713, 24436, 34085),
	(37279, 'α', 7.655033, 5.224993, 0.34, 0.42, 3.51, 'CMi', 'F5IV', 2943, 37279, 61421),
	(7588, 'α', 1.628569, -57.236753, 0.46, -0.16, 42.8, 'Eri', 'B6Vep', 472, 7588, 10144),
	(27989, 'α', 5.919529, 7.407064, 0.50, 1.85, 168.0, 'Ori', 'M1-2Ia', 2061, 27989, 39801),
	(68702, 'β', 14.063729, -60.373035, 0.61, -0.23, 120.0, 'Cen', 'B1III', 5267, 68702, 122451),
	(97649, 'α', 19.846388, 8.868321, 0.76, 0.22, 5.13, 'Aql', 'A7V', 7557, 97649, 187642),
	(60718, 'α', 12.443311, -63.099093, 0.76, -0.24, 98.3, 'Cru', 'B0.5IV', 4730, 60718, 108248),
	(21421, 'α', 4.598677, 16.509301, 0.86, 1.54, 20.4, 'Tau', 'K5III', 1457, 21421, 29139),
	(80763, 'α', 16.490128, -26.432002, 0.96, 1.83, 170.0, 'Sco', 'M1.5Iab', 6134, 80763, 148478),
	(65474, 'α', 13.419883, -11.161319, 0.97, -0.23, 76.6, 'Vir', 'B1III-IV', 5056, 65474, 116658),
	(37826, 'β', 7.755277, 28.026183, 1.14, 1.00, 10.36, 'Gem', 'K0III', 2990, 37826, 62509),
	(113368, 'α', 22.960848, -29.622236, 1.16, 0.09, 7.70, 'PsA', 'A3V', 8728, 113368, 216956),
	(102098, 'α', 20.690532, 45.280339, 1.25, 0.09, 802.0, 'Cyg', 'A2Ia', 7924, 102098, 197345),
	(62434, 'β', 12.795350, -59.688764, 1.25, -0.24, 85.0, 'Cru', 'B0.5III', 4853, 62434, 111123);
-- The other stars of the constellation figures below.
INSERT INTO Star VALUES
	(25336, 'γ', 5.418851, 6.349703, 1.64, -0.22, 77.0, 'Ori', 'B2III', 1790, 25336, 35468),
	(27366, 'κ', 5.795941, -9.669605, 2.09, -0.17, 198.0, 'Ori', 'B0.5Ia', 2004, 27366, 38771),
	(26727, 'ζ', 5.679313, -1.942572, 1.77, -0.21, 226.0, 'Ori', 'O9.5Ib', 1948, 26727, 37742),
	(26311, 'ε', 5.603559, -1.201919, 1.69, -0.18, 606.0, 'Ori', 'B0Ia', 1903, 26311, 37128),
	(25930, 'δ', 5.533445, -0.299092, 2.23, -0.22, 212.0, 'Ori', 'O9.5II', 1852, 25930, 36486),
	(61084, 'γ', 12.519433, -57.113213, 1.64, 1.59, 27.2, 'Cru', 'M3.5III', 4763, 61084, 108903),
	(59747, 'δ', 12.252420, -58.748927, 2.79, -0.23, 105.0, 'Cru', 'B2IV', 4656, 59747, 106490),
	(92420, 'β', 18.834662, 33.362667, 3.52, 0.00, 294.0, 'Lyr', 'B7Vpe', 7106, 92420, 174638),
	(93194, 'γ', 18.982395, 32.689557, 3.25, -0.05, 190.0, 'Lyr', 'B9III', 7178, 93194, 176437),
	(91971, 'ζ1', 18.746206, 37.605115, 4.36, 0.19, 47.0, 'Lyr', 'Am', 7056, 91971, 173648),
	(92791, 'δ2', 18.908398, 36.898613, 4.30, 1.68, 274.0, 'Lyr', 'M4II', 7139, 92791, 175588),
	(100453, 'γ', 20.370473, 40.256679, 2.23, 0.67, 560.0, 'Cyg', 'F8Iab', 7796, 100453, 194093),
	(95947, 'β1', 19.512022, 27.959681, 3.05, 1.13, 130.0, 'Cyg', 'K3II', 7417, 95947, 183912),
	(102488, 'ε', 20.770190, 33.970256, 2.48, 1.03, 22.3, 'Cyg', 'K0III', 7949, 102488, 197989),
	(97165, 'δ', 19.749576, 45.130810, 2.87, -0.03, 50.6, 'Cyg', 'B9.5III', 7528, 97165, 186882),
	(54061, 'α', 11.062130, 61.750839, 1.79, 1.07, 37.7, 'UMa', 'K0III', 4301, 54061, 95689),
	(53910, 'β', 11.030689, 56.382427, 2.37, -0.02, 24.4, 'UMa', 'A1V', 4295, 53910, 95418),
	(58001, 'γ', 11.897168, 53.694760, 2.44, 0.04, 25.5, 'UMa', 'A0V', 4554, 58001, 103287),
	(59774, 'δ', 12.257086, 57.032617, 3.31, 0.08, 24.7, 'UMa', 'A3V', 4660, 59774, 106591),
	(62956, 'ε', 12.900472, 55.959821, 1.77, -0.02, 25.3, 'UMa', 'A1III-IVp', 4905, 62956, 112185),
	(65378, 'ζ', 13.398761, 54.925362, 2.27, 0.02, 26.3, 'UMa', 'A2V', 5054, 65378, 116656),
	(67301, 'η', 13.792344, 49.313265, 1.86, -0.19, 31.9, 'UMa', 'B3V', 5191, 67301, 120315);

CREATE TABLE Constellation (id INTEGER PRIMARY KEY, name TEXT, ra REAL, dec REAL, latinName TEXT,
	numberOfStars INTEGER, scale REAL, imageRa REAL, imageDec REAL, angle REAL, model TEXT);
-- scale: the figure's angular radius in degrees.
INSERT INTO Constellation VALUES
	(1, 'Ori', 5.58, 5.9, 'Orion', 7, 12, 5.58, 5.9, 0, 'Ori'),
	(2, 'Cru', 12.45, -60.0, 'Crux', 4, 4, 12.45, -60.0, 0, 'Cru'),
	(3, 'Lyr', 18.85, 36.7, 'Lyra', 5, 6, 18.85, 36.7, 0, 'Lyr'),
	(4, 'Cyg', 20.58, 44.5, 'Cygnus', 5, 12, 20.58, 44.5, 0, 'Cyg'),
	(5, 'UMa', 11.30, 50.7, 'Ursa Major', 7, 14, 11.30, 50.7, 0, 'UMa');

CREATE TABLE StarsPair (constellationID INTEGER, star1 INTEGER, star2 INTEGER);
CREATE INDEX StarsPairConstellation ON StarsPair (constellationID);
INSERT INTO StarsPair VALUES
	(1, 27989, 25336), (1, 27989, 26727), (1, 25336, 25930), (1, 25930, 26311), (1, 26311, 26727),
	(1, 26727, 27366), (1, 25930, 24436),
	(2, 60718, 61084), (2, 62434, 59747),
	(3, 91262, 91971), (3, 91971, 92420), (3, 92420, 93194), (3, 93194, 92791), (3, 92791, 91971),
	(4, 102098, 100453), (4, 100453, 95947), (4, 102488, 100453), (4, 100453, 97165),
	(5, 54061, 53910), (5, 53910, 58001), (5, 58001, 59774), (5, 59774, 54061), (5, 59774, 62956),
	(5, 62956, 65378), (5, 65378, 67301);

-- objectType: 1 galaxy, 2 globular cluster, 3 open cluster, 4 nebula, 5 planetary nebula (names Mtype<n>).
-- infoType: 0 image only, 1 tomography, 2 globular, 3 galaxy. dimension in degrees; the id is the key.
CREATE TABLE DeepSpaceObject (magnitude REAL, id INTEGER PRIMARY KEY, name TEXT, ra REAL, dec REAL,
	constellation TEXT, distance REAL, objectType INTEGER, infoType INTEGER, dimension REAL,
	axisX REAL, axisY REAL, axisZ REAL, angle REAL);
INSERT INTO DeepSpaceObject VALUES
	(3.44, 31, 'M31', 0.712306, 41.269167, 'And', 778000, 1, 3, 3.17, 0, 1, 0, 35),
	(4.0, 42, 'M42', 5.588139, -5.391111, 'Ori', 412, 4, 1, 1.1, 0, 1, 0, 0),
	(5.8, 13, 'M13', 16.694778, 36.459722, 'Her', 6800, 2, 2, 0.33, 0, 1, 0, 0),
	(1.6, 45, 'M45', 3.79, 24.116667, 'Tau', 136, 3, 0, 1.83, 0, 1, 0, 0),
	(8.8, 57, 'M57', 18.893083, 33.029167, 'Lyr', 790, 5, 0, 0.025, 0, 1, 0, 0),
	(8.4, 51, 'M51', 13.497972, 47.195278, 'CVn', 7050000, 1, 3, 0.19, 0, 1, 0, 0);

CREATE TABLE DSOGalaxyInfo (id INTEGER PRIMARY KEY, type TEXT);
INSERT INTO DSOGalaxyInfo VALUES (31, 'Sb'), (51, 'Sc');
CREATE TABLE DSOGlobularInfo (id INTEGER PRIMARY KEY, concentration REAL, concentrationIndex INTEGER);
INSERT INTO DSOGlobularInfo VALUES (13, 1.53, 5);
CREATE TABLE DSONebulaInfo (id INTEGER PRIMARY KEY, fade REAL, scale REAL, angle REAL, axisX REAL, axisY REAL,
	axisZ REAL, ra REAL, dec REAL);
INSERT INTO DSONebulaInfo VALUES (42, 1, 1, 0, 0, 1, 0, 5.588139, -5.391111);

-- Days counted from 0 on 1 January; a shower over New Year ends after day 365.
CREATE TABLE Meteor (id INTEGER PRIMARY KEY, name TEXT, ra REAL, dec REAL, speed REAL, rating INTEGER,
	startDay INTEGER, finishDay INTEGER, peakDay INTEGER, magnitude REAL, constellation TEXT);
INSERT INTO Meteor VALUES
	(1, 'Quadrantids', 15.33, 49.5, 41, 3, 361, 376, 367, 0, 'Boo'),
	(2, 'Lyrids', 18.07, 34.0, 49, 2, 103, 119, 111, 0, 'Lyr'),
	(3, 'Perseids', 3.2, 58.0, 59, 3, 197, 235, 223, 0, 'Per'),
	(4, 'Geminids', 7.47, 33.0, 35, 3, 337, 350, 347, 0, 'Gem');

-- The Sun, the planets and the Moon; id 0 the Sun, 1..8 the planets, a moon its planet's id times ten plus n.
CREATE TABLE PlanetObject (id INTEGER PRIMARY KEY, name TEXT, parentID INTEGER, radius REAL, albedo REAL,
	selectable INTEGER, hasBump INTEGER, hasCloud INTEGER, hasMissions INTEGER);
INSERT INTO PlanetObject VALUES
	(0, 'Sun', -1, 696000.0 / 6400, 0, 1, 0, 0, 0),
	(1, 'Mercury', 0, 2439.7 / 6400, 0.142, 1, 1, 0, 0),
	(2, 'Venus', 0, 6051.8 / 6400, 0.689, 1, 0, 1, 0),
	(3, 'Earth', 0, 6371.0 / 6400, 0.434, 0, 1, 1, 0),
	(31, 'Moon', 3, 1737.4 / 6400, 0.12, 1, 1, 0, 1),
	(4, 'Mars', 0, 3389.5 / 6400, 0.170, 1, 1, 0, 1),
	(5, 'Jupiter', 0, 69911.0 / 6400, 0.538, 1, 0, 1, 0),
	(6, 'Saturn', 0, 58232.0 / 6400, 0.499, 1, 0, 1, 0),
	(7, 'Uranus', 0, 25362.0 / 6400, 0.488, 1, 0, 1, 0),
	(8, 'Neptune', 0, 24622.0 / 6400, 0.442, 1, 0, 1, 0),
	(91, 'Pluto', 0, 1188.3 / 6400, 0.52, 1, 1, 0, 0);

-- Small bodies: type 7 dwarf, 8 asteroid, 9 comet; J2000 elements: perihelion distance q (AU), e, i, node, peri
-- (degrees) and the Julian day of perihelion.
CREATE TABLE EllipticalObject (id INTEGER PRIMARY KEY, name TEXT, type INTEGER, radius REAL, albedo REAL,
	hasBump INTEGER, hasModel INTEGER, hasTexture INTEGER, info TEXT, descriptionURL TEXT,
	q REAL, e REAL, i REAL, node REAL, peri REAL, perihelionJD REAL);
INSERT INTO EllipticalObject VALUES
	(101, 'Ceres', 7, 469.7 / 6400, 0.09, 0, 0, 0, NULL, 'https://en.wikipedia.org/wiki/Ceres_(dwarf_planet)',
		2.558684, 0.0760090, 10.59407, 80.3055, 73.59764, 2458638.754),
	(102, 'Eris', 7, 1163.0 / 6400, 0.96, 0, 0, 0, NULL, 'https://en.wikipedia.org/wiki/Eris_(dwarf_planet)',
		38.270546, 0.43607, 44.040, 35.951, 151.639, 2342158.459),
	(201, 'Vesta', 8, 262.7 / 6400, 0.42, 0, 0, 0, NULL, 'https://en.wikipedia.org/wiki/4_Vesta',
		2.15195, 0.08874, 7.14043, 103.8091, 150.7285, 2457452.858),
	(301, 'Halley', 9, 5.5 / 6400, 0.04, 0, 0, 0, NULL, 'https://en.wikipedia.org/wiki/Halley%27s_Comet',
		0.58597, 0.96714, 162.26269, 58.42008, 111.33249, 2446467.395),
	(302, 'Encke', 9, 2.4 / 6400, 0.05, 0, 0, 0, NULL, 'https://en.wikipedia.org/wiki/Comet_Encke',
		0.3393, 0.8471, 11.35, 334.19, 187.1, 2460240.1);

CREATE TABLE InteriorObject (planetID INTEGER, layer INTEGER, radius REAL, angle REAL);
INSERT INTO InteriorObject VALUES (3, 1, 0.19, 0), (3, 2, 0.55, 30), (3, 3, 0.99, 60), (3, 4, 1.0, 90),
	(4, 1, 0.54, 0), (4, 2, 0.98, 45), (4, 3, 1.0, 90);

CREATE TABLE MissionObject (id INTEGER PRIMARY KEY, name TEXT, planetID INTEGER, modelTag TEXT, landing INTEGER);
INSERT INTO MissionObject VALUES (1, 'Apollo11', 31, 'Apollo', 1), (2, 'Curiosity', 4, 'Curiosity', 1);

-- Satellites: two-line elements, model, standard magnitude (at 1000 km, half lit), and the search categories.
CREATE TABLE Satellite (noradID INTEGER PRIMARY KEY, name TEXT, category TEXT, line1 TEXT, line2 TEXT);
INSERT INTO Satellite VALUES
	(25544, 'ISS (ZARYA)', 'stations',
		'1 25544U 98067A   08264.51782528 -.00002182  00000-0 -11606-4 0  2927',
		'2 25544  51.6416 247.4627 0006703 130.5360 325.0288 15.72125391563537'),
	(20580, 'HST', 'science',
		'1 20580U 90037B   19321.38711875  .00000471  00000-0  17700-4 0  9991',
		'2 20580  28.4699 288.8102 0002495 321.7771 171.5855 15.09299865423838'),
	(5, 'VANGUARD 1', 'historical',
		'1 00005U 58002B   00179.78495062  .00000023  00000-0  28098-4 0  4753',
		'2 00005  34.2682 348.7242 1859667 331.7664  19.3264 10.82419157413667');
CREATE TABLE SatelliteObject (noradID INTEGER PRIMARY KEY, modelTag TEXT, baseRotationX REAL, baseRotationY REAL,
	baseRotationZ REAL, baseRotationAngle REAL);
INSERT INTO SatelliteObject VALUES (25544, 'ISS', 0, 1, 0, 90), (20580, 'Hubble', 0, 1, 0, 0);
CREATE TABLE SatelliteMagnitude (noradID INTEGER PRIMARY KEY, stdmag REAL);
INSERT INTO SatelliteMagnitude VALUES (25544, -1.8), (20580, 2.2), (5, 11.0);
CREATE TABLE SatelliteCategory (name TEXT PRIMARY KEY, localizedName TEXT, section TEXT, priority INTEGER);
INSERT INTO SatelliteCategory VALUES
	('stations', 'SAT_CAT_STATIONS', '', 1),
	('science', 'SAT_CAT_SCIENCE', 'SAT_SECTION_SCIENCE', 0),
	('historical', 'SAT_CAT_HISTORICAL', 'SAT_SECTION_HISTORY', 0);

-- Cities: latitude north, longitude east (degrees), altitude (m), country by ISO 3166 code.
CREATE TABLE Location (id INTEGER PRIMARY KEY, Name TEXT, Country TEXT, Latitude REAL, Longitude REAL, Altitude REAL);
INSERT INTO Location VALUES
	(1, 'London', 'GB', 51.5074, -0.1278, 11),
	(2, 'New York', 'US', 40.7128, -74.0060, 10),
	(3, 'Tokyo', 'JP', 35.6895, 139.6917, 40),
	(4, 'Moscow', 'RU', 55.7558, 37.6173, 156),
	(5, 'Sydney', 'AU', -33.8688, 151.2093, 58),
	(6, 'Paris', 'FR', 48.8566, 2.3522, 35),
	(7, 'Washington', 'US', 38.9072, -77.0369, 22),
	(8, 'Rio de Janeiro', 'BR', -22.9068, -43.1729, 5),
	(9, 'Cairo', 'EG', 30.0444, 31.2357, 23),
	(10, 'Beijing', 'CN', 39.9042, 116.4074, 44),
	(11, 'Cape Town', 'ZA', -33.9249, 18.4241, 25),
	(12, 'Boston', 'US', 42.3601, -71.0589, 43),
	(13, 'Stockholm', 'SE', 59.3293, 18.0686, 28);

COMMIT;
