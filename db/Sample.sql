-- Sample data for a try: the grant tables and two open protocols.
INSERT INTO grants VALUES (1, 'R01-100', 0);
INSERT INTO grants VALUES (2, 'R01-200', 0);
INSERT INTO projects VALUES (10, 'Smith', 1, 1, 'Heart Study');
INSERT INTO projects VALUES (20, 'Jones', 0, 2, 'Lung Study');
INSERT INTO certification VALUES ('IRB-1', 0, 'Dr. Smith', 10);
INSERT INTO certification VALUES ('IRB-2', 0, 'Dr. Jones', 20);
INSERT INTO consent VALUES ('IRB-1', 'Heart Study', 'R01-100', 'Smith', '1/1/1900', '1/1/1900', 'Open', '1/1/1900', 20);
INSERT INTO consent VALUES ('IRB-2', 'Lung Study', 'R01-200', 'Jones', '1/1/1900', '1/1/1900', 'Open', '1/1/1900', 10);
INSERT INTO consentsubjects VALUES ('IRB-1', 'Heart Study', 'Ann Lee', '2/10/2024', 34, 'Female', 'Not Hispanic or Latino', 'Active', 'Consented', '', 1, 'Asian', '');
INSERT INTO consentsubjects VALUES ('IRB-1', 'Heart Study', 'Bo Diaz', '3/15/2024', 12, 'Male', 'Hispanic or Latino', 'Active', 'Consented', '', 1, 'White', '');
