CREATE TABLE items (id INTEGER PRIMARY KEY, name TEXT, value TEXT, _Width TEXT);
INSERT INTO items VALUES (1, 'Pump', '10', '1');
INSERT INTO items VALUES (2, 'Valve', '20', '2');
INSERT INTO items VALUES (3, 'Tank', '30', '3');
INSERT INTO items VALUES (4, 'Filter', '40', '4');
INSERT INTO items VALUES (5, 'Meter', '50', '5');
