-- The capacitor monitor's tables, for MariaDB: loaded by db/setup.sh and by the tests.
-- Columns are in the order the program reads them by position.
CREATE TABLE asset (number INT PRIMARY KEY, runtime_old DOUBLE NOT NULL DEFAULT 0);
CREATE TABLE rc_origin (id INT AUTO_INCREMENT PRIMARY KEY, rc DOUBLE NOT NULL DEFAULT 0, runtime DOUBLE NOT NULL DEFAULT 0,
  runtime0 DOUBLE NOT NULL DEFAULT 0, rc_name VARCHAR(20) NOT NULL DEFAULT '');
CREATE TABLE rc_base (id INT AUTO_INCREMENT PRIMARY KEY, rc_base DOUBLE NOT NULL DEFAULT 0, rc_name VARCHAR(20) NOT NULL DEFAULT '',
  date_info VARCHAR(10) NOT NULL DEFAULT '');
DELIMITER //
BEGIN NOT ATOMIC
  DECLARE run_time_cols TEXT DEFAULT '';
  DECLARE factor_cols TEXT DEFAULT '';
  FOR cu IN 0..9 DO
    FOR part IN 0..6 DO
      SET @unit = CONCAT('cu', cu, IF(part < 6, CONCAT('_axis', part), '_rect'));
      EXECUTE IMMEDIATE CONCAT('CREATE TABLE score_info_', @unit, ' (record_num INT AUTO_INCREMENT PRIMARY KEY,
        rc_score DOUBLE NOT NULL DEFAULT 0, temp_score DOUBLE NOT NULL DEFAULT 0, ripple_score DOUBLE NOT NULL DEFAULT 0,
        sum_score DOUBLE NOT NULL DEFAULT 0, date_info VARCHAR(10) NOT NULL DEFAULT '''', display_sum DOUBLE NOT NULL DEFAULT 0,
        display_date VARCHAR(10) NOT NULL DEFAULT '''', temp DOUBLE NOT NULL DEFAULT 0, runtime DOUBLE NOT NULL DEFAULT 0)');
      EXECUTE IMMEDIATE CONCAT('INSERT INTO score_info_', @unit, ' (rc_score, temp_score, ripple_score, sum_score, date_info)
        VALUES (100, 100, 100, 100, DATE_FORMAT(CURDATE(), ''%Y/%m/%d''))');
      EXECUTE IMMEDIATE CONCAT('CREATE TABLE run_data_', @unit, ' (record_num INT AUTO_INCREMENT PRIMARY KEY,
        date_info VARCHAR(10) NOT NULL DEFAULT '''', r370_max DOUBLE NOT NULL DEFAULT 0,
        r370_max_display DOUBLE NOT NULL DEFAULT 0, r370_date_display VARCHAR(10) NOT NULL DEFAULT '''')');
      SET run_time_cols = CONCAT(run_time_cols, ', run_time_', @unit, ' DOUBLE NOT NULL DEFAULT 0');
    END FOR;
    EXECUTE IMMEDIATE CONCAT('CREATE TABLE rc_info_', cu, ' (record_num INT AUTO_INCREMENT PRIMARY KEY, rc_time1 INT NOT NULL DEFAULT 0)');
    EXECUTE IMMEDIATE CONCAT('CREATE TABLE dc_info_', cu, ' (record_num INT AUTO_INCREMENT PRIMARY KEY,
      r70_date VARCHAR(10) NOT NULL DEFAULT '''', r70_max DOUBLE NOT NULL DEFAULT 0, r70_min DOUBLE NOT NULL DEFAULT 0,
      r70_max_display DOUBLE NOT NULL DEFAULT 0, r70_min_display DOUBLE NOT NULL DEFAULT 0,
      r70_date_display VARCHAR(10) NOT NULL DEFAULT '''')');
    SET factor_cols = CONCAT(factor_cols, ', rect_factor_', cu, ' DOUBLE NOT NULL DEFAULT 1');
    INSERT INTO asset (number) VALUES (cu + 1);
  END FOR;
  EXECUTE IMMEDIATE CONCAT('CREATE TABLE run_time_info (record_num INT AUTO_INCREMENT PRIMARY KEY', run_time_cols, ')');
  INSERT INTO run_time_info () VALUES ();
  EXECUTE IMMEDIATE CONCAT('CREATE TABLE factor (idfactor INT AUTO_INCREMENT PRIMARY KEY', factor_cols, ')');
  INSERT INTO factor () VALUES ();
END //
DELIMITER ;
